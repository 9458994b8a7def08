/*
 * Artillery module, room type 18, with no data beyond the base module's; its data copy overrides
 * only pass through to the base.
 */
using UnityEngine;

namespace BellaRo
{
	public class ArtilleryModule : Module
	{
		public ArtilleryModule() : base()
		{
		}
		
		public override byte RoomType
		{
			get { return 18; }
		}
	    
	    protected override void UpdateIsOperatingStatus()
	    {
	        // Operation follows IsManned alone, with no autopilot or crew-state check.
	        IsOperating = IsManned;
	    }

		protected override void CreateIFNotExistData()
		{
			if (Data == null)
				Data = new ArtilleryModuleData();
		}
		
		public override void CopyFromModuleData(ModuleData data)
		{
			base.CopyFromModuleData(data);                 
		}
		
		public override void UpdateToModuleData(ModuleData data)
		{
			base.UpdateToModuleData(data);
		}
	}
}
