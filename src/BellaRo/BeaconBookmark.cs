/*
 * Stores a bookmark placed on a beacon: its type, title, linked quest Guid, mission name and
 * removal flag. It reads and writes these to a binary stream in a fixed order that ends with the
 * beacon's own data. Listeners subscribe to OnNotifyUpdate and are called whenever NotifyUpdate
 * runs.
 */
using System;
using System.IO;
 
namespace BellaRo
{
	public class BeaconBookmark
	{
		public int BookMarkID;
		public Beacon Beacon;
		public string Title;
		//what kind of bookmarking(created by player or quest)
		public int BookmarkType;
		public Guid QuestGuid;
		public string MissionName;
		//whether we need to remove this bookmark when missions ends or player leaves the beacon.
		public bool IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon;
		public int MarkerType;
		
		public event Action<BeaconBookmark> OnNotifyUpdate;
		
		public BeaconBookmark ()
		{
			IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon = false;
			MissionName = string.Empty;
		}

		public bool IsAnyTypeOfBookmarkMission()
		{
            return this.BookmarkType == Settings.BOOKMARK_TYPE_MISSION || this.BookmarkType == Settings.BOOKMARK_TYPE_DAILY_QUEST_MISSION;
		}
		
		
		/// <summary>
		/// Version-gated fields keep their defaults for older data. Before version 37 the remove
		/// flag stays false from the constructor, and before version 63 MarkerType stays 0. Beacon
		/// is a field, so its RestoreData fills it in place.
		/// </summary>
		public void RestoreData (BinaryReader reader, int version)
		{
			this.BookMarkID = reader.ReadInt32 ();
			this.BookmarkType = reader.ReadInt32 ();
			this.Title = reader.ReadString ();
			byte[] questGuid = reader.ReadBytes (16);
			this.QuestGuid = new Guid (questGuid);
			this.MissionName = reader.ReadString ();
			
			//backward compatibility
			if (version >= 37) {
				this.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon = reader.ReadBoolean ();
			}

			if(version >= 63) {
				this.MarkerType = reader.ReadInt32 (); 
			}

			this.Beacon.RestoreData (reader, version);
		}
		
		/// <summary>
		/// Always writes both gated fields, so the output has the layout that RestoreData reads at
		/// version 63 or later.
		/// </summary>
		public void WriteData (BinaryWriter writer)
		{
			writer.Write (this.BookMarkID);
			writer.Write (this.BookmarkType);
			writer.Write (this.Title);
			writer.Write (this.QuestGuid.ToByteArray (), 0, 16);
			writer.Write (this.MissionName);
			writer.Write (this.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon);
			writer.Write (this.MarkerType); 
			
			this.Beacon.WriteData (writer);
		}
		
		public void NotifyUpdate ()
		{
			if (this.OnNotifyUpdate != null) {
				this.OnNotifyUpdate (this);
			}
		}
		
		public override string ToString ()
		{
			string x = string.Format (
				           "{0}\nID: {1}\nType: {2}\nQuestGuid: {3}\nTitle: {4}\nMissionName: {5}\nRemoveWhenMissionEndOrPlayerLeave: {6}ฃื",
				base.ToString (),
				this.BookMarkID,
				this.BookmarkType,
				this.QuestGuid,
				this.Title,
				this.MissionName,
				this.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon);
			return x;
		}
	}
}
