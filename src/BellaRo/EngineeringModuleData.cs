/*
 * Adds repair, fire-extinguish and ship-health values to the base module record. RestoreData reads
 * the three fields only for version 25 or later; for older data the initializers keep 0.25 for
 * both rates and 0 for the health bonus. WriteData writes them in the same order after the base
 * fields.
 */
using UnityEngine;

namespace BellaRo
{
	public class EngineeringModuleData : ModuleData
	{
		public float ModuleHealthRepairRate = 0.25f;
		public float ExtinguishRate = 0.25f;//Extinguish the fire withing 4 second;
		public byte ShipHealthBonus;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if (version >= 25)
			{
				ModuleHealthRepairRate = reader.ReadSingle();
				ExtinguishRate = reader.ReadSingle();
				ShipHealthBonus = reader.ReadByte();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(ModuleHealthRepairRate);
			writer.Write(ExtinguishRate); //Extinguish the fire withing 4 second;
			writer.Write(ShipHealthBonus);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as EngineeringModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			ModuleHealthRepairRate = other_cast.ModuleHealthRepairRate;
			ExtinguishRate = other_cast.ExtinguishRate;
			ShipHealthBonus = other_cast.ShipHealthBonus;
		}
	}
}
