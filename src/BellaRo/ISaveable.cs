/*
 * Contract for objects written to a binary stream and restored with a version number.
 */
using System.IO;

namespace BellaRo
{
    public interface ISaveable
    {
        void WriteData(BinaryWriter writer);
        void RestoreData(BinaryReader reader, int version);
    }
}
