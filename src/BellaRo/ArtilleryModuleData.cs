using System.IO;
using UnityEngine;

namespace BellaRo
{
	/// <summary>
	///	Artillery module data.<br />
	///	This class is the data-oriented definiton of the Artillery module.<br /><br />
	///	<b>Created in alpha 3 v2, Feb 08, 2014</b>
	/// </summary>
	public class ArtilleryModuleData : ModuleData
	{
		/// <summary>
		/// Artillery data adds no fields; saving and loading only pass through the base data.
		/// </summary>
		public ArtilleryModuleData()
		{

		}

		/// <summary>
		/// Virtual method to restore data from binary reader.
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
			// Reads nothing beyond the base, so WriteData must write nothing beyond it either.
			base.RestoreData(reader, version);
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
		}
	}
}
