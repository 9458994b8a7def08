/*
 * Adds engine bonuses to the base module record and reads several older layouts. RestoreData
 * always reads the two bonus bytes. It then discards values that older versions stored and that
 * map to no field. Finally it reads ChargingRate from version 34 and CargoSizeBonus from version
 * 50.
 */
using UnityEngine;

namespace BellaRo
{
	public class EngineModuleData : ModuleData
	{
		public byte EvasionBonus;
		public byte FuelTankBonus;
		public float ChargingRate;
		public byte CargoSizeBonus;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			EvasionBonus = reader.ReadByte();
			FuelTankBonus = reader.ReadByte();
			// Before version 34, two floats follow the bonuses; reading and dropping them keeps
			// later reads aligned with the stream.
			if(version<34)
			{
				reader.ReadSingle();
				reader.ReadSingle();
			}

			if (version <= 14)
				reader.ReadSingle();
			// Example: version 20 skips two floats and two bytes, then reads nothing more, so
			// ChargingRate and CargoSizeBonus keep their current values.
			if (version >= 15 && version < 34)
			{
				reader.ReadByte();
				reader.ReadByte();
			}
			if(version>=34)
			{
				ChargingRate = reader.ReadSingle();
			}
			if(version >= 50)
			{
				CargoSizeBonus = reader.ReadByte();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(EvasionBonus);
			writer.Write(FuelTankBonus);
			writer.Write(ChargingRate);
			writer.Write(CargoSizeBonus);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as EngineModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			EvasionBonus = other_cast.EvasionBonus;
			FuelTankBonus = other_cast.FuelTankBonus;
			ChargingRate = other_cast.ChargingRate;
			CargoSizeBonus = other_cast.CargoSizeBonus;
		}

	}
}
