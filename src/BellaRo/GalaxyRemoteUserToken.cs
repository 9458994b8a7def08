/*
 * A map token for another player's team on a quest. It keeps the quest name, quest Guid and remote
 * team and notifies listeners once when it is removed. It saves and loads these together with the
 * token's position, sector, galaxy and beacon.
 */
namespace BellaRo
{
    using System;
    using System.IO;

    using BellaRo.Utilities;
    using BellaRo.Entity.Online;

    public class GalaxyRemoteUserToken : GalaxyToken
    {
        private string mQuestName;
        private Guid mQuestGuid;
        private RemoteTeam mRemoteTeam;

        public event Action<GalaxyRemoteUserToken> OnRemoved;

        public Guid QuestGuid 
        {
            get { return this.mQuestGuid; }
        }

        public string QuestName
        {
            get { return this.mQuestName; }
        }

        public RemoteTeam RemoteTeam
        {
            get { return this.mRemoteTeam; }
        }

        public GalaxyRemoteUserToken(RemoteTeam remoteTeam, Guid questGuid, string questName)
            : base(Settings.TOKEN_TYPE_REMOTE_USER)
        {
            this.mQuestName = questName;
            this.mRemoteTeam = remoteTeam;
            this.mQuestGuid = questGuid;
        }

        /// <summary>
        /// Handlers are cleared after the single call, so a second call does nothing.
        /// </summary>
        public void ManageOnRemove()
        {
            if (OnRemoved != null)
            {
                OnRemoved(this);
                OnRemoved = null;
            }
        }


        /// <summary>
        /// The layout is: a quest flag, then the name and 16 Guid bytes when the name is non-empty;
        /// a team flag, then the username; x and y; sector and galaxy as bytes; and the beacon
        /// last. RestoreData reads the fields in exactly this order.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            bool isValidQuestName = !string.IsNullOrEmpty(mQuestName);
            writer.Write(isValidQuestName);
            if (isValidQuestName)
            {
                writer.Write(this.mQuestName);
                writer.Write(this.mQuestGuid.ToByteArray(), 0, 16);
            }

            bool hasRemoteTeam = (this.mRemoteTeam != null);
            writer.Write(hasRemoteTeam);

            if (hasRemoteTeam)
            {
                writer.Write(this.mRemoteTeam.Username);
            }
            
            writer.Write(this.Point.x);
            writer.Write(this.Point.y);
            writer.Write((byte)this.Sector);
            writer.Write((byte)this.Galaxy);
            this.Beacon.WriteData(writer);            
        }

        public void RestoreData(BinaryReader reader, int version)
        {
            bool isValidQuestName = reader.ReadBoolean();
            if (isValidQuestName)
            {
                this.mQuestName = reader.ReadString();
                // Data before version 66 has no Guid bytes, so mQuestGuid keeps whatever value the
                // token already had.
                if (version >= 66)
                {
                    byte[] guidBytes = reader.ReadBytes(16);
                    this.mQuestGuid = new Guid(guidBytes);
                }
            }
            else
            {
                // The Guid is written only with a non-empty name, so an empty name restores
                // Guid.Empty.
                this.mQuestName = string.Empty;
                this.mQuestGuid = Guid.Empty;
            }
            
            bool hasRemoteTeam = reader.ReadBoolean();
            if (hasRemoteTeam)
            {
                string remoteTeamName = reader.ReadString();
                // The team is stored only by username and is rebuilt from the cache storage on
                // load.
                this.mRemoteTeam = CacheRemoteTeamStorage.Instance.LoadRemoteTeam(remoteTeamName);
            }
            else
            {
                this.mRemoteTeam = null;
            }
            
            this.Point.x = reader.ReadSingle();
            this.Point.y = reader.ReadSingle();
            this.Sector = reader.ReadByte();
            this.Galaxy = reader.ReadByte();
            this.Beacon.RestoreData(reader, version);
            
        }
    }
}
