/*
 * Adds a crew experience bonus byte to the base module record. RestoreData reads it only for
 * version 15 or later, otherwise it stays 0. WriteData always writes it, and CopyFrom copies it
 * after the base state.
 */
using UnityEngine;

namespace BellaRo
{
	public class TrainingModuleData : ModuleData
	{
		public byte CrewExperienceBonus;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if (version >= 15)
			{
				CrewExperienceBonus = reader.ReadByte();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(CrewExperienceBonus);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as TrainingModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			CrewExperienceBonus = other_cast.CrewExperienceBonus;
		}
	}
}
