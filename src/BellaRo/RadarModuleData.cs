/*
 * Adds two accuracy bonus bytes to the base module record, each introduced at a different format
 * version. RestoreData reads ShipAccuracyBonus from version 22 and the manned bonus from version
 * 34, so version 30 data fills only the first and leaves the manned bonus 0. WriteData always
 * writes both.
 */
using UnityEngine;

namespace BellaRo
{
	public class RadarModuleData : ModuleData
	{
		public byte ShipAccuracyBonus;
		public byte ShipAccuracyBonusWhenManned;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if (version >= 22)
			{
				ShipAccuracyBonus = reader.ReadByte();
			}
			if(version>=34)
			{
				ShipAccuracyBonusWhenManned = reader.ReadByte();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(ShipAccuracyBonus);
			writer.Write(ShipAccuracyBonusWhenManned);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as RadarModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			ShipAccuracyBonus = other_cast.ShipAccuracyBonus;
			ShipAccuracyBonusWhenManned = other_cast.ShipAccuracyBonusWhenManned;
		}
	}
}
