/*
 * Holds a weapon module's firing, damage and element settings on top of the base module record and
 * serializes them after the base fields. The constants expose Settings' bullet and element codes
 * under weapon-local names. RestoreData reads each field only from the version that introduced it
 * and discards two floats that pre-version-10 data carries. WriteData always writes the newest
 * layout.
 */
using System;
using UnityEngine;
using System.IO;

namespace BellaRo
{
	public class WeaponModuleData : ModuleData
	{
		public const byte BULLET_TYPE_GUN = Settings.BULLET_TYPE_GUN;
		public const byte BULLET_TYPE_MISSILE = Settings.BULLET_TYPE_MISSILE;
		public const byte BULLET_TYPE_BEAM = Settings.BULLET_TYPE_BEAM;
		public const byte BULLET_TYPE_BOMB = Settings.BULLET_TYPE_BOMB;
		public const byte BULLET_TYPE_CLUSTER_MISSILE = Settings.BULLET_TYPE_CLUSTER_MISSILE;
		public const byte ELEMENT_NONE = Settings.WEAPON_ELEMENT_TYPE_NONE;
		public const byte ELEMENT_ELECTRIC = Settings.WEAPON_ELEMENT_TYPE_ELECTRIC;
		public const byte ELEMENT_FIRE = Settings.WEAPON_ELEMENT_TYPE_FIRE;
		public const byte ELEMENT_GAS = Settings.WEAPON_ELEMENT_TYPE_GAS;
		public const byte ELEMENT_ICE = Settings.WEAPON_ELEMENT_TYPE_ICE;
		/// <summary>
		/// No weapon has it yet; the first free element code (Settings: new elements take 5 or higher).
		/// </summary>
		public const byte ELEMENT_TYPE_HEAL = 5;

		//Weapon options
		public byte ElementType;
		public byte BulletType;
		public byte BulletStyle;
		public byte WeaponLevel;

		public float BurstRate = 0.3f;
		public float BulletSpeed = 6f;
		public Int32 ShotPerCharge = 1;
		public float RechargeRate = 1f; //this is not a percentage. 1 means recharge of 1 shot is 1 second
		/// <summary>
		/// Serialized and copied like the settings around it, so a timer value in progress survives
		/// a write and restore.
		/// </summary>
		public float RechargeTimer; //this is the timer, 0 means it will recharge next action. +RechargeRate is added at selection stage,+RechargeRate is added to this timer at selected stage

		/// <summary>
		/// These initial values survive RestoreData only for fields it does not read; with version
		/// 11, ShieldDamagesPerShot keeps its 1 because it is read only from version 12.
		/// </summary>
		public byte RoomDamagesPerShot = 1;
		public byte HullDamagesPerShot = 1;
		public byte CrewDamagesPerShot = 5;
		public byte GasDamageDurationPerShot = 1;
		public byte IceDamageDurationPerShot = 1;
		public byte ElectricDamageDurationPerShot = 1;
		public byte ShieldDamagesPerShot = 1;
		/// <summary>
		/// BreachChance, FireChance and BaseAccuracy start at 0 and stay 0 when restoring data
		/// older than versions 13, 14 and 23 respectively.
		/// </summary>
		public byte BreachChance;
		public byte FireChance;
		public byte BaseAccuracy;
		public float BeamChargeTime;
		public Int32 InitialHeatStrength;

		/// <summary>
		/// Reads in WriteData's order with version gates between fields; gate order matters because
		/// each read advances the stream. Example: version 11 reads no shield, breach or fire
		/// bytes, skips no floats, and reads none of the version 23+ fields.
		/// </summary>
		public override void RestoreData(BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
			ElementType = reader.ReadByte();
			BulletType = reader.ReadByte();
			BulletStyle = reader.ReadByte();
			// Set before the gate, so data older than version 9, which has no level byte, gets
			// level 1 instead of the instance's previous value.
			WeaponLevel = 1;
			if (version >= 9)
			{
				WeaponLevel = reader.ReadByte();
			}
			BurstRate = reader.ReadSingle();
			BulletSpeed = reader.ReadSingle();
			ShotPerCharge = reader.ReadInt32();
			RechargeRate = reader.ReadSingle();
			RechargeTimer = reader.ReadSingle();
			RoomDamagesPerShot = reader.ReadByte();
			HullDamagesPerShot = reader.ReadByte();
			CrewDamagesPerShot = reader.ReadByte();
			GasDamageDurationPerShot = reader.ReadByte();
			IceDamageDurationPerShot = reader.ReadByte();
			ElectricDamageDurationPerShot = reader.ReadByte();
			if (version >= 12)
				ShieldDamagesPerShot = reader.ReadByte();
			if (version >= 13)
				BreachChance = reader.ReadByte();
			if (version >= 14)
				FireChance = reader.ReadByte();
			// Data older than version 10 carries two floats here with no matching field; for such
			// data the 12, 13 and 14 gates are all closed, so these floats directly follow
			// ElectricDamageDurationPerShot and must be consumed before BaseAccuracy.
			if (version < 10)
			{
				reader.ReadSingle();
				reader.ReadSingle();
			}
			if (version >= 23)
				BaseAccuracy = reader.ReadByte();
			if (version >= 24)
				BeamChargeTime = reader.ReadSingle();
			if (version >= 30)
				InitialHeatStrength = reader.ReadInt32();
		}
		/// <summary>
		/// Writes every field with no gates, so the output reads back correctly only with a version
		/// that opens every gate in both this class's and the base's RestoreData.
		/// </summary>
		public override void WriteData(BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(ElementType);
			writer.Write(BulletType);
			writer.Write(BulletStyle);
			writer.Write(WeaponLevel);
			writer.Write(BurstRate);
			writer.Write(BulletSpeed);
			writer.Write(ShotPerCharge);
			writer.Write(RechargeRate);
			writer.Write(RechargeTimer);
			writer.Write(RoomDamagesPerShot);
			writer.Write(HullDamagesPerShot);
			writer.Write(CrewDamagesPerShot);
			writer.Write(GasDamageDurationPerShot);
			writer.Write(IceDamageDurationPerShot);
			writer.Write(ElectricDamageDurationPerShot);
			writer.Write(ShieldDamagesPerShot);
			writer.Write(BreachChance);
			writer.Write(FireChance);
			writer.Write(BaseAccuracy);
			writer.Write(BeamChargeTime);
			writer.Write(InitialHeatStrength);
		}
		/// <summary>
		/// Copies every weapon field, RechargeTimer included, after the base state.
		/// </summary>
		public override void CopyFrom(ModuleData other)
		{
			var other_cast = other as WeaponModuleData;
			if (other_cast == null)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			base.CopyFrom(other);
			ElementType = other_cast.ElementType;
			BulletType = other_cast.BulletType;
			BulletStyle = other_cast.BulletStyle;
			WeaponLevel = other_cast.WeaponLevel;
			BurstRate = other_cast.BurstRate;
			BulletSpeed = other_cast.BulletSpeed;
			ShotPerCharge = other_cast.ShotPerCharge;
			RechargeRate = other_cast.RechargeRate;
			RechargeTimer = other_cast.RechargeTimer;
			RoomDamagesPerShot = other_cast.RoomDamagesPerShot;
			HullDamagesPerShot = other_cast.HullDamagesPerShot;
			CrewDamagesPerShot = other_cast.CrewDamagesPerShot;
			GasDamageDurationPerShot = other_cast.GasDamageDurationPerShot;
			IceDamageDurationPerShot = other_cast.IceDamageDurationPerShot;
			ElectricDamageDurationPerShot = other_cast.ElectricDamageDurationPerShot;
			ShieldDamagesPerShot = other_cast.ShieldDamagesPerShot;
			BreachChance = other_cast.BreachChance;
			FireChance = other_cast.FireChance;
			BaseAccuracy = other_cast.BaseAccuracy;
			BeamChargeTime = other_cast.BeamChargeTime;
			InitialHeatStrength = other_cast.InitialHeatStrength;
		}
	}
}
