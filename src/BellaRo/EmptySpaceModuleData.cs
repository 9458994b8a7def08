/*
 * Empty-space module record with no fields of its own. Its substitute room type lives in the base
 * Style byte, so it serializes exactly like the base.
 */
using System.IO;

namespace BellaRo
{
	public class EmptySpaceModuleData : ModuleData
	{
		public byte SubtituteRoomType
		{
			get { return Style; }
			set { Style = value; }
		}

		public override void RestoreData(BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);
		}

		public override void WriteData(BinaryWriter writer)
		{
			base.WriteData(writer);
		}
	}
}
