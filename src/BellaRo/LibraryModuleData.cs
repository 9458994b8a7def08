/*
 * Library module record with no fields of its own; reading and writing defer entirely to the base.
 */
using UnityEngine;

namespace BellaRo
{
	public class LibraryModuleData : ModuleData
	{
		public override void RestoreData(System.IO.BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
		}
		public override void WriteData(System.IO.BinaryWriter writer)
		{
			base.WriteData(writer);
		}
	}
}
