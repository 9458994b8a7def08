/*
 * Adds cloak timing and an evasion flag to the base module record. For version 21 or later,
 * RestoreData reads duration, recharge rate and evasion, in that order, after the base fields.
 * Older data keeps the initial values. WriteData emits the same three fields in the same order.
 */
using UnityEngine;

namespace BellaRo
{
	public class CloakModuleData : ModuleData
	{
		/// <summary>
		/// Data older than version 21 has no cloak fields, so this initial 1 is what such records
		/// end up with.
		/// </summary>
		public byte Evasion = 1;//0: No. 1: Yes

		public float CloakDuration;
		public float RechargeRate;

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			if (version >= 21)
			{
				CloakDuration = reader.ReadSingle();
				RechargeRate = reader.ReadSingle();
				Evasion = reader.ReadByte();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);

			writer.Write(CloakDuration);
			writer.Write(RechargeRate);
			writer.Write(Evasion);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as CloakModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			CloakDuration = other_cast.CloakDuration;
			RechargeRate = other_cast.RechargeRate;
			Evasion = other_cast.Evasion;
		}
	}
}
