/*
 * Adds three float research bonuses to the base module record, stored after the base fields.
 * WriteData and RestoreData both use the order foundry, archive, engineering. RestoreData reads
 * them only for version 22 or later, leaving them 0 for older data. CopyFrom copies them after the
 * base state.
 */
using UnityEngine;

namespace BellaRo
{
	public class ResearchModuleData : ModuleData
	{
		public float FoundryResearchBonus;
		public float ArchiveResearchBonus;
		public float EngineeringResearchBonus;

		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(FoundryResearchBonus);
			writer.Write(ArchiveResearchBonus);
			writer.Write(EngineeringResearchBonus);
		}
		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if(version >= 22)
			{
				FoundryResearchBonus = reader.ReadSingle();
				ArchiveResearchBonus = reader.ReadSingle();
				EngineeringResearchBonus = reader.ReadSingle();
			}
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as ResearchModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			FoundryResearchBonus = other_cast.FoundryResearchBonus;
			ArchiveResearchBonus = other_cast.ArchiveResearchBonus;
			EngineeringResearchBonus = other_cast.EngineeringResearchBonus;
		}
	}
}
