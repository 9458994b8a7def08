/*
 * A map token for an enemy quest. It resolves a display title from the quest database and notifies
 * listeners once when it is removed. It saves and loads its quest name, movement flag, position,
 * beacon and sector/galaxy bytes in a fixed order that RestoreData must mirror.
 */
namespace BellaRo
{
    using System;
    using System.IO;

    public class GalaxyEnemyToken : GalaxyToken
    {
        public string QuestName;
        public bool IsAllowToMove;

        public event Action<GalaxyEnemyToken> OnRemoved;
        public string TitleName { get; private set; }

        public GalaxyEnemyToken(string questName) : base(Settings.TOKEN_TYPE_ENEMY)
		{
            QuestName = questName;
            IsAllowToMove = true;
            UpdateTitleName();            
		}

        /// <summary>
        /// An empty quest name leaves TitleName unchanged. Otherwise the title falls back to the
        /// quest name, and the bootstrap mission's name replaces it when both the quest and that
        /// mission exist.
        /// </summary>
        private void UpdateTitleName()
        {
            if (string.IsNullOrEmpty(QuestName))
            {
                return;
            }

            Quest q = Quest.CreateFromDatabase(QuestName);

            TitleName = QuestName;

            if (q != null)
            {
                Mission m = q.GetBootStrapMission();
                if (m != null)
                {
                    TitleName = m.Name;
                }
            }
            
        }

        public void ManageOnRemoved()
        {
            if (OnRemoved != null)
            {
                OnRemoved(this);
                OnRemoved = null;// Drop All Handlers
            }
        }
		
		public void WriteData(BinaryWriter writer)
		{
            writer.Write(QuestName);
            writer.Write(IsAllowToMove);
            writer.Write(Point.x);
            writer.Write(Point.y);
			Beacon.WriteData(writer);

            // Sector and galaxy are stored as single bytes, so values above 255 wrap.
            byte sectorID = (byte)this.Sector;
            byte planetID = (byte)this.Galaxy;

            writer.Write(sectorID);
            writer.Write(planetID);
		}

		public void RestoreData(BinaryReader reader, int version)
		{
            QuestName = reader.ReadString();
            IsAllowToMove = reader.ReadBoolean();
            Point.x = reader.ReadSingle();
            Point.y = reader.ReadSingle();
			Beacon.RestoreData(reader, version);
            UpdateTitleName();

            // Data older than version 48 has no sector or galaxy bytes, so both default to 1.
            this.Galaxy = 1;
            this.Sector = 1;
            if (version >= 48)
            {
                this.Sector = reader.ReadByte();
                this.Galaxy = reader.ReadByte();
            }
        }
    }
}
