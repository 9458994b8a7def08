/*
 * Describes how a ship is drawn, as a material name plus a texture offset and scale, keyed by a
 * byte id. Each style is kept in its own "<id>.style" file in the ship data folder.
 * GetOrCreateShipStyle is the entry point: it loads the file when one exists. Otherwise it starts
 * from the default style, stamps the requested id on it and writes it out, so later calls find the
 * file.
 */
using System;
using System.Linq;
using System.IO;

using UnityEngine;

namespace BellaRo
{
    public class ShipStyle
    {
        /// <summary>
        /// A private constructor leaves GetOrCreateShipStyle and GetDefaultShipStyle as the only
        /// ways to get an instance from outside.
        /// </summary>
        private ShipStyle()
        {
            // disable creating empty ship style form constructor, instead use  ShipStyle.GetOrCreateShipStyle(byte id)
        }
        public byte Id;
        public string MaterialName; // ex ShipMI1-02
        public Vector2 Offset;
        public Vector2 Scale;

        public void RestoreData(BinaryReader reader)
        {
        }

        public void WriteData(BinaryWriter writer)
        {
            // The field order is fixed: the id byte, the material string, then four floats for
            // offset x, offset y, scale x and scale y.
            writer.Write(Id);
            writer.Write(MaterialName);
            writer.Write(Offset.x);
            writer.Write(Offset.y);
            writer.Write(Scale.x);
            writer.Write(Scale.y);
        }

        private static string GetSaveDataShipDirectory()
        {
            return FileManager.GetGameDataShipDataFolder();
        }

        public void Save()
        {
            // The file name comes only from Id; for example, id 7 gives "7.style".
            String file_path = string.Format("{0}.style", Id);
            file_path = Path.Combine(GetSaveDataShipDirectory(), file_path);

            string directory_path = Path.GetDirectoryName(file_path);
            // Creates the ship data folder on the first save, because File.Open does not create
            // missing directories.
            if (!Directory.Exists(directory_path))
            {
                Directory.CreateDirectory(directory_path);
            }

            // FileMode.Create overwrites an existing file for this id.
            using (BinaryWriter writer = new BinaryWriter(File.Open(file_path, FileMode.Create)))
            {
                WriteData(writer);
            }
        }

        private void Load()
        {
            String file_path = string.Format("{0}.style", Id);
            file_path = Path.Combine(GetSaveDataShipDirectory(), file_path);

            using (BinaryReader reader = new BinaryReader(File.Open(file_path, FileMode.Open)))
            {
                RestoreData(reader);
            }
        }

        public static ShipStyle GetOrCreateShipStyle(byte id)
        {
            // try to load style from file first
            ShipStyle style = new ShipStyle();
            String file_path = string.Format("{0}.style", id);
            file_path = Path.Combine(GetSaveDataShipDirectory(), file_path);

            // if the file is not exists then use default style and override id
            if (File.Exists(file_path))
            {
                // Id must be set before Load, because Load builds the file path from it.
                style.Id = id;
                style.Load();
            }
            else
            {
                // The default style carries id 0, so the requested id replaces it before Save
                // names the file.
                style = GetDefaultShipStyle();
                style.Id = id;
                style.Save();
            }
            return style;
        }

        public static ShipStyle GetDefaultShipStyle()
        {
            return new ShipStyle
            {
                Id = 0,
                Offset = new Vector2(-2.7f, 0.22f),
                Scale = new Vector2(5.8f, 5.8f),
                MaterialName = "CommonShip01"
            };
        }
    }
}
