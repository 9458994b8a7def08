/*
 * Adds one after-battle missile bonus byte to the base module record, stored after the base
 * fields. RestoreData reads it only for version 22 or later, otherwise it stays 0. WriteData
 * always writes it, and CopyFrom copies it after the base state.
 */
using UnityEngine;

namespace BellaRo
{
	public class FoundryModuleData : ModuleData
	{
		public byte AfterBattleMissileBonus;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if (version >= 22)
			{
				AfterBattleMissileBonus = reader.ReadByte();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(AfterBattleMissileBonus);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as FoundryModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			AfterBattleMissileBonus = other_cast.AfterBattleMissileBonus;
		}
	}
}
