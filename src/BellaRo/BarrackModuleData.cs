using System;
using System.IO;
using UnityEngine;

namespace BellaRo
{
	/// <summary>
	///	Barrack module data.<br />
	///	This class is the data-oriented definiton of the Barrack module.<br /><br />
	///	<b>Created in alpha 3 v2, Feb 08, 2014</b>
	/// </summary>
	public class BarrackModuleData : ModuleData
	{
		/// <summary>
		///	Attribute key - Heal rate.
		/// </summary>
		public const int ATTRIBUTE_KEY_HEAL_RATE = 101;

		/// <summary>
		///	Attribute key - Crew bonus slot.
		/// </summary>
		public const int ATTRIBUTE_KEY_CREW_BONUS_SLOT = 102;

		/// <summary>
		///	Health point restores per second for sleeping crew.
		/// </summary>
		public float HealRate;

		/// <summary>
		///	This is only valid if this index is one of the room blocks.
		/// </summary>
		public byte CrewBonusSlot;

		public BarrackModuleData()
		{

		}

		/// <summary>
		///	Virtual method to restore data from binary reader.
		///		<example>Usage:<br />
		///		ModuleData someKindOfModuleData = new SomeKindOfModuleData();<br />
		///		<br />FileStreamp fp = File.Open (myFilePath);
		///		<br />BinaryReader reader = new BinaryReader(fp);<br />
		///		<br />someKindOfModuleData.RestoreData(reader);
		///	</example>
		/// </summary>
		/// <param name="reader">BinaryReader.</param>
		public override void RestoreData(BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);

			// Files older than version 16 lack these fields and leave them at their defaults of 0,
			// while WriteData always writes them.
			if (version >= 16)
			{
				this.HealRate = reader.ReadSingle();
				this.CrewBonusSlot = reader.ReadByte();
			}
		}

		/// <summary>
		/// Virtual method to write data to binary writer.
		///		<example>Usage:<br />
		///		ModuleData someKindOfModuleData = new SomeKindOfModuleData();<br />
		///		<br />FileStream fp = File.Open (myFilePath);
		///		<br />BinaryWriter writer = new BinaryWriter(fp);<br />
		///		<br />someKindOfModuleData.WriteData(writer);
		///	</example>
		/// </summary>
		/// <param name="writer">Binary Writer.</param>
		public override void WriteData(BinaryWriter writer)
		{
			base.WriteData(writer);
			writer.Write(this.HealRate);
			writer.Write(this.CrewBonusSlot);
		}


		public override void CopyFrom(ModuleData other)
		{
			BarrackModuleData bmd = other as BarrackModuleData;
			// Only logs on a type mismatch; execution carries on and reading from the null bmd
			// throws.
			if (null == bmd)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			
			base.CopyFrom(other);

			this.HealRate = bmd.HealRate;
			this.CrewBonusSlot = bmd.CrewBonusSlot;
		}
	}
}
