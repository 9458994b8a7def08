/*
 * Barrack module, room type 1, that carries a heal rate and a crew slot bonus through the module
 * data round trip and adds the slot bonus to the ship's crew slots on each bonus reload.
 */
using UnityEngine;

namespace BellaRo
{
	public class BarrackModule : Module
	{
		public float HealRate;
		public byte CrewBonusSlot;
		
		public BarrackModule() : base()
		{
		}

		public override byte RoomType
		{
			get { return 1; }
		}
		
		protected override void CreateIFNotExistData()
		{
			if (Data == null)
				Data = new BarrackModuleData();
		}
		
		public override void CopyFromModuleData(ModuleData data)
		{
			base.CopyFromModuleData(data);
			// data must be a BarrackModuleData, or the as-cast yields null and the field reads
			// throw.
			BarrackModuleData b = data as BarrackModuleData;
			HealRate = b.HealRate;
			CrewBonusSlot = b.CrewBonusSlot;
		}
		
		public override void UpdateToModuleData(ModuleData data)
		{
			base.UpdateToModuleData(data);
			BarrackModuleData b = data as BarrackModuleData;
			b.HealRate = HealRate;
			b.CrewBonusSlot = CrewBonusSlot;
		}

		public override void OnReloadBonus(int iteration)
		{
			base.OnReloadBonus(iteration);

			// Adds instead of assigning, so slot bonuses from several modules stack.
			this.Ship.CrewSlot += CrewBonusSlot;
		}
	}
}
