/*
 * Adds two healing rates and a revive chance to the base module record, stored after the base
 * fields in that order.
 */
using UnityEngine;

namespace BellaRo
{
	public class InfirmaryModuleData : ModuleData
	{
		public float HealRate;
		public float ShipHealRate;
		public float ReviveChance;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			// Up to version 15 the two heal rates were stored as single bytes and are widened to
			// float here, so a stored byte 3 becomes 3.0. From version 16 on all three are floats,
			// the layout WriteData produces.
			if (version <= 15)
			{
				HealRate = reader.ReadByte();
				ShipHealRate = reader.ReadByte();
				ReviveChance = reader.ReadSingle();
			}
			else
			{
				HealRate = reader.ReadSingle();
				ShipHealRate = reader.ReadSingle();
				ReviveChance = reader.ReadSingle();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(HealRate);
			writer.Write(ShipHealRate);
			writer.Write(ReviveChance);
		}

		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as InfirmaryModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			HealRate = other_cast.HealRate;
			ShipHealRate = other_cast.ShipHealRate;
			ReviveChance = other_cast.ReviveChance;
		}
	}
}
