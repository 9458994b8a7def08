/*
 * Adds luxury and gold values to the base module record. RestoreData always reads the Luxury byte,
 * then GoldChance from version 25 and GoldBonus from version 50, so version 40 data leaves
 * GoldBonus 0. WriteData always writes all three in that order.
 */
using UnityEngine;

namespace BellaRo
{
	public class VIPModuleData : ModuleData
	{
		public byte Luxury;
		public float GoldChance;
		public float GoldBonus;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			Luxury = reader.ReadByte();
			if (version >= 25)
			{
				GoldChance = reader.ReadSingle();
			}
			if (version >= 50)
			{
				GoldBonus = reader.ReadSingle();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(Luxury);
			writer.Write(GoldChance);
			writer.Write(GoldBonus);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as VIPModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			Luxury = other_cast.Luxury;
			GoldChance = other_cast.GoldChance;
			GoldBonus = other_cast.GoldBonus;
		}
	}
}
