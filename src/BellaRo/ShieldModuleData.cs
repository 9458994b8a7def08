/*
 * Adds manned and unmanned recharge rates, a shield bonus and a reboot rate to the base module
 * record. Two helpers turn a rate into whole seconds per shield unit.
 */
using UnityEngine;

namespace BellaRo
{
	public class ShieldModuleData : ModuleData
	{
		public float MannedRechargeRate = 1;//for step 14, it is 1 second per 1 shield (before that 1second per 2 shield)
		public float UnmannedRechargeRate = 0.5f;
		public int ShieldBonus = 1;
		public float ShieldRebootRate = 0;

		/// <summary>
		/// Rounds 1 / rate up to whole seconds: the default 0.5 gives 2, and 0.3 gives 3.33 rounded
		/// up to 4. A rate of 0 yields infinity.
		/// </summary>
		public float GetUnmannedRechargeRate_as_SecondPerUnit()
		{
			return Mathf.Ceil((1f / UnmannedRechargeRate));
		}

		public float GetMannedRechargeRate_as_SecondPerUnit()
		{
			return Mathf.Ceil((1f / MannedRechargeRate));
		}

		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			// These three are read for every version; the reboot rate is read only from version 18
			// and otherwise keeps its current value.
			MannedRechargeRate = reader.ReadSingle();
			UnmannedRechargeRate = reader.ReadSingle();
			ShieldBonus = reader.ReadInt32();
			if (version >= 18)
			{
				ShieldRebootRate = reader.ReadSingle();
			}
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(MannedRechargeRate);
			writer.Write(UnmannedRechargeRate);
			writer.Write(ShieldBonus);
			writer.Write(ShieldRebootRate);
		}
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as ShieldModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			MannedRechargeRate = other_cast.MannedRechargeRate;
			UnmannedRechargeRate = other_cast.UnmannedRechargeRate;
			ShieldBonus = other_cast.ShieldBonus;
		}
	}
}
