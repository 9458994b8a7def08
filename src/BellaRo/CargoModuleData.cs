/*
 * Adds three cargo bonus fields to the base module record and stores them right after the base
 * fields in the binary layout. RestoreData reads them only when the version is 25 or later, so
 * older data leaves them at zero. WriteData always writes them. CopyFrom copies the base state
 * first, then the three bonuses.
 */
using UnityEngine;

namespace BellaRo
{
	public class CargoModuleData : ModuleData
	{
		public int MagazineSizeBonus;
		public byte CargoSizeBonus;
		public byte ShipHealthBonus;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if (version >= 25)
			{
				MagazineSizeBonus = reader.ReadInt32();
				CargoSizeBonus = reader.ReadByte();
				ShipHealthBonus = reader.ReadByte();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(MagazineSizeBonus);
			writer.Write(CargoSizeBonus);
			writer.Write(ShipHealthBonus);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as CargoModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			MagazineSizeBonus = other_cast.MagazineSizeBonus;
			CargoSizeBonus = other_cast.CargoSizeBonus;
			ShipHealthBonus = other_cast.ShipHealthBonus;
		}
	}
}
