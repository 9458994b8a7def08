/*
 * Holds one visited location as a sector number, a galaxy number and a beacon. It compares two
 * locations by all three parts and writes or reads them in a fixed binary order, so a list of them
 * can be saved and restored.
 */
using System.IO;

namespace BellaRo.Entity.AdventureBook.DailyTasks.InternalDataStructure
{
    public struct EncapsulateBeaconLocation
    {
        public int Sector;
        public int Galaxy;
        public Beacon Beacon;

        public EncapsulateBeaconLocation(int sector, int galaxy, Beacon beacon)
        {
            Sector = sector;
            this.Galaxy = galaxy;
            this.Beacon = beacon;
        }

        /// <summary>
        /// Two locations are equal only when sector, galaxy and beacon all match; the two operators
        /// below apply the same test.
        /// </summary>
        public override bool Equals(object obj)
        {
            EncapsulateBeaconLocation comparedTo = (EncapsulateBeaconLocation)obj;
            return comparedTo.Sector == Sector && comparedTo.Galaxy == Galaxy && comparedTo.Beacon == Beacon;
        }

        public static bool operator ==(EncapsulateBeaconLocation b1, EncapsulateBeaconLocation b2)
        {
            return b1.Sector == b2.Sector && b1.Galaxy == b2.Galaxy && b1.Beacon == b2.Beacon;
        }

        public static bool operator !=(EncapsulateBeaconLocation b1, EncapsulateBeaconLocation b2)
        {
            return !(b1.Sector == b2.Sector && b1.Galaxy == b2.Galaxy && b1.Beacon == b2.Beacon);
        }

        public void WriteData(BinaryWriter writer)
        {
            writer.Write(Sector);
            writer.Write(Galaxy);
            Beacon.WriteData(writer);
        }

        /// <summary>
        /// Reads in the order WriteData wrote: sector, galaxy, then the beacon's own data; as a
        /// struct method it fills the instance it is called on.
        /// </summary>
        public void RestoreData(BinaryReader reader, int version)
        {
            Sector = reader.ReadInt32();
            Galaxy = reader.ReadInt32();
            Beacon.RestoreData(reader, version);
        }
    }
}
