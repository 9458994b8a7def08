/*
 * Stores one team's maintenance appointment: its due time, which work is booked as bit flags in
 * Options, the team's Guid and a gold price for instant maintenance. WriteData and RestoreData
 * must keep the same field order: the date, the options byte, 16 Guid bytes, then the gold value.
 * The flag checks feed the gem price.
 */
using System;
using System.IO;

using UnityEngine;


namespace BellaRo
{
    public class TeamMaintenanceJob
    {
        /// <summary>
        /// The options are single bits, so they combine; for example 3 means hull and missile, and
        /// 7 means all three.
        /// </summary>
        public const byte OPTION_HULL = 1;
        public const byte OPTION_MISSILE = 2;
        public const byte OPTION_FUEL = 4; 
        public const byte OPTION_MASK_IS_MAINTENANCE_HULL = OPTION_HULL;
        public const byte OPTION_MASK_IS_MAINTENANCE_MISSILE = OPTION_MISSILE;
        public const byte OPTION_MASK_IS_MAINTENANCE_FUEL = OPTION_FUEL;

        public DateTime AppointmentDate;
        public byte Options;
        public Guid TeamGuid;
        public int GoldRequireForInstantMaintenance;

        public TeamMaintenanceJob()
        {
        }

        public void RestoreData(BinaryReader reader, int version)
        {
            long dateInBinary = reader.ReadInt64();
            AppointmentDate = DateTime.FromBinary(dateInBinary);
            Options = reader.ReadByte();

            byte[] guidBytes = reader.ReadBytes(16);
            TeamGuid = new Guid(guidBytes);

            // Data with a version below 45 has no gold value, so this default of 500 stays.
            GoldRequireForInstantMaintenance = 500;
            if (version >= 45)
                GoldRequireForInstantMaintenance = reader.ReadInt32();
        }

        public void WriteData(BinaryWriter writer)
        {
            long dateInBinary = AppointmentDate.ToBinary();
            writer.Write(dateInBinary);
            writer.Write(Options);
            // The gold value is always written, so this data stays aligned only when read back
            // with a version of 45 or higher.
            writer.Write(TeamGuid.ToByteArray(), 0, 16);
            writer.Write(GoldRequireForInstantMaintenance);
        }

        public bool IsMaintenanceFuel()
        {
            return (Options & OPTION_FUEL) > 0;
        }

        public bool IsMaintenanceHull()
        {
            return (Options & OPTION_HULL) > 0;
        }

        public bool IsMaintenanceMissile()
        {
            return (Options & OPTION_MISSILE) > 0;
        }

        public TimeSpan GetTimeLeft()
        {
            // The result is negative once the appointment time has passed.
            return AppointmentDate.Subtract(DateTime.Now);
        }

        /// <summary>
        /// Hull and missile each add 3 gems and fuel adds nothing, so Options 7 costs 6 gems and
        /// Options 4 costs 0.
        /// </summary>
        public int GetNumberOfGemToPayForInstantMaintenance()
        {
            int result = 0;

            if (IsMaintenanceHull())
                result += 3;

            if (IsMaintenanceMissile())
                result += 3;

            return result;
        }
    }
}
