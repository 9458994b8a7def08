/*
 * Canteen module, room type 5, that stores a crew health bonus (1 by default) in its module data
 * and adds it to the ship's crew health bonus on each bonus reload.
 */
using UnityEngine;

namespace BellaRo
{
	public class CanteenModule : Module
	{
		public byte CrewHealthBonus = 1;
		
		public CanteenModule() : base()
		{
		}
		
		public override byte RoomType
		{
			get{ return 5; }
		}
		
		protected override void CreateIFNotExistData()
		{
			if (Data == null)
				Data = new CanteenModuleData();
		}
		
		public override void CopyFromModuleData(ModuleData data)
		{
			base.CopyFromModuleData(data);
			
			// data must be a CanteenModuleData, or the as-cast yields null and the read throws.
			CanteenModuleData m = data as CanteenModuleData;
			CrewHealthBonus = m.CrewHealthBonus;
		}
		
		public override void UpdateToModuleData(ModuleData data)
		{
			base.UpdateToModuleData(data);
			
			CanteenModuleData m = data as CanteenModuleData;
			m.CrewHealthBonus = CrewHealthBonus;
		}
		
		public override void OnReloadBonus(int iteration)
		{
			base.OnReloadBonus(iteration);
			
			this.Ship.CrewHealthBonus += CrewHealthBonus;
		}
	}
}
