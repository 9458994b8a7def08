/*
 * Cargo module, room type 7, whose ship health, magazine size and cargo size bonuses are copied to
 * and from CargoModuleData and added onto the ship on each bonus reload.
 */
using UnityEngine;

namespace BellaRo
{
	public class CargoModule : Module
	{
		public int MagazineSizeBonus;
		public byte CargoSizeBonus;
		public byte ShipHealthBonus;
		
		public CargoModule() : base()
		{
		}

		public override byte RoomType
		{
			get{ return 7; }
		}

		protected override void CreateIFNotExistData()
		{
			if (Data == null)
				Data = new CargoModuleData();
		}
		
		public override void CopyFromModuleData(ModuleData data)
		{
			base.CopyFromModuleData(data);
			
			CargoModuleData m = data as CargoModuleData;
			MagazineSizeBonus = m.MagazineSizeBonus;
			CargoSizeBonus = m.CargoSizeBonus;
			ShipHealthBonus = m.ShipHealthBonus;
		}
		
		public override void UpdateToModuleData(ModuleData data)
		{
			base.UpdateToModuleData(data);
			
			CargoModuleData m = data as CargoModuleData;
			m.MagazineSizeBonus = MagazineSizeBonus;
			m.CargoSizeBonus = CargoSizeBonus;
			m.ShipHealthBonus = ShipHealthBonus;
		}

		public override void OnReloadBonus(int iteration)
		{
			base.OnReloadBonus(iteration);

			// Each bonus is added, not set, so it stacks with the bridge's health and magazine
			// bonuses and with any other module's.
			this.Ship.Health += ShipHealthBonus;
			this.Ship.MagazineSize += MagazineSizeBonus;
			this.Ship.CargoSize += CargoSizeBonus;
		}
	}
}
