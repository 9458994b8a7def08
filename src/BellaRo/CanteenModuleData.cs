using System;
using System.IO;
using UnityEngine;

namespace BellaRo
{
	/// <summary>
	///	Canteen module data.<br />
	///	This class is the data-oriented definiton of the Canteen module.<br /><br />
	///	<b>Created in alpha 3 v2, Feb 08, 2014</b>
	/// </summary>
	public class CanteenModuleData : ModuleData
	{
		/// <summary>
		///	Attribute key - Crew health bonus for ship of this module.
		/// </summary>
		public byte CrewHealthBonus = 1;	//default value 1


		public CanteenModuleData()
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
			
			// Files older than version 15 keep the default of 1 rather than reading a byte.
			if (version >= 15)
			{
				this.CrewHealthBonus = reader.ReadByte();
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
			
			writer.Write(this.CrewHealthBonus);
		}

		public override void CopyFrom(ModuleData other)
		{
			CanteenModuleData cmd = other as CanteenModuleData;
			// A wrong type is only logged; the copy below then throws on null.
			if (null == cmd)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}

			base.CopyFrom(other);
			this.CrewHealthBonus = cmd.CrewHealthBonus;
		}
	}
}
