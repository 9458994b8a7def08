/*
 * Adds a security level byte to the base module record. RestoreData reads it only for version 25
 * or later, otherwise it stays 0. WriteData always writes it after the base fields, and CopyFrom
 * copies it after the base state.
 */
using UnityEngine;

namespace BellaRo
{
	public class PrisonModuleData : ModuleData
	{
		public byte SecurityLevel;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if (version >= 25)
			{
				SecurityLevel = reader.ReadByte();
			}

		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(SecurityLevel);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as PrisonModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			SecurityLevel = other_cast.SecurityLevel;
		}
	}
}
