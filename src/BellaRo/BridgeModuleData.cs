using UnityEngine;
using System.IO;

namespace BellaRo
{
	public class BridgeModuleData : ModuleData
	{
		/// <summary>
		///	Amount for magazine size bouns when bridge alive. 0 ~ 300(integer value).
		/// </summary>
		public int MagazineSizeBonus; 

		/// <summary>
		///	Bonus amount for Ship's Health while driving in battle. 0 ~ 255.
		/// </summary>
		public byte ShipHealthBonus;

		/// <summary>
		///	Increased Ship Evasion amount while Bridge room is manned. 0 ~ 255.
		/// </summary>
		public byte MannedShipEvasion;

		/// <summary>
		///	Increased Ship Evasion amount while Bridge room is unmanned. 0 ~ 255.
		/// </summary>
		public byte UnmannedShipEvasion;

		#region Methods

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
			// No version check here, so these four fields must always follow the base data in this
			// exact order: an int and three bytes.
			MagazineSizeBonus = reader.ReadInt32();
			ShipHealthBonus = reader.ReadByte();
			MannedShipEvasion = reader.ReadByte();
			UnmannedShipEvasion = reader.ReadByte();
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
			writer.Write(MagazineSizeBonus);
			writer.Write(ShipHealthBonus);
			writer.Write(MannedShipEvasion);
			writer.Write(UnmannedShipEvasion);
		}

		/// <summary>
		/// Copy the attributes from the other ModuleData, if it's the same type of room
		/// </summary>
		/// <param name="other"></param>
		public override void CopyFrom(ModuleData other)
		{
			BridgeModuleData bmd = other as BridgeModuleData;
			// A wrong type is only logged; the field copies below then throw on null.
			if (null == bmd)
			{
				Debug.LogError("Try to copy from the different type of module data");
			}
			
			base.CopyFrom(other);
			
			this.MagazineSizeBonus = bmd.MagazineSizeBonus;
			this.ShipHealthBonus = bmd.ShipHealthBonus;
			this.MannedShipEvasion = bmd.MannedShipEvasion;
			this.UnmannedShipEvasion = bmd.UnmannedShipEvasion;
		}

		#endregion
	}
}
