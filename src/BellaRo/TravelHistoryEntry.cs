/*
 * Serializes one visit as the beacon's own data followed by the visit time as a 64-bit value from
 * DateTime.ToBinary, and RestoreData must read the fields back in that same order.
 */
using System;
using System.IO;
using UnityEngine;

namespace BellaRo
{
	public struct TravelHistoryEntry
	{
		public Beacon  VisitedBeacon;
		public DateTime VisitedDateTime;

		public void WriteData(BinaryWriter writer)
		{
			VisitedBeacon.WriteData(writer);
			long _VisitedDateTime = VisitedDateTime.ToBinary();
			writer.Write(_VisitedDateTime);
		}

		public void RestoreData(BinaryReader reader, int version)
		{
			VisitedBeacon.RestoreData(reader,version);
			long _VisitedDateTime = reader.ReadInt64();
			VisitedDateTime = DateTime.FromBinary(_VisitedDateTime);
		}
	}
}
