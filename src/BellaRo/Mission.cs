/*
 * Loads a mission from a binary TextAsset in Resources. The file holds an Int32 format version,
 * the quest and mission names, an opening scene chain, and a count of reaction scene chains, each
 * tagged with a type byte that selects the field it fills. The raw asset bytes are kept in
 * mRawData, so WriteData can save the identity and timestamps together with those bytes and
 * RestoreData can parse them again through the same loader. Each loaded reaction chain, or the
 * opening chain when there are no reaction chains, ends up with an EndMission command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;


namespace BellaRo
{
	public class Mission
	{
		public string Name;

		public string QuestName;

		public byte MissionType;
		
		public MissionScene OpeningScene;

		public MissionScene EnemyWillEscapeScene;
		public MissionScene EnemyDidEscapeScene;
		public MissionScene EnemySurrenderScene;
		public MissionScene EnemyDestoryedScene;
		public MissionScene EnemyKilledScene;

		public MissionScene MissionFailScene;
		public MissionScene GuestLostScene;

		public MissionScene MissionSuccessScene;
		public MissionScene GuestRescuedScene;

		public MissionScene CountdownStartScene;
		public MissionScene CountdownPauseScene;
		public MissionScene CountdownResumeScene;
		public MissionScene CountdownStopScene;
		public MissionScene CountdownWillTimeoutScene;
		public MissionScene CountdownTimeoutScene;

		public Guid ReferenceGuid { get; private set; }

		public DateTime CreatedOn { get; private set; }

		public DateTime UpdatedOn { get; private set; }

		public string ResourcePath { get; private set; }

		public Guid QuestReferenceGuid { get; private set; }

		/// <summary>
		/// A copy of the whole resource file, version number included; WriteData stores it and
		/// RestoreData parses it again instead of saving each scene separately.
		/// </summary>
		private byte[] mRawData;

		/// <summary>
		/// Private, so missions come only from the factory methods; the quest link stays Guid.Empty
		/// until SetParentQuest is called.
		/// </summary>
		private Mission()
		{
			QuestReferenceGuid = Guid.Empty;
		}

		public static Mission CreateEmptyMission()
		{
			var mission = new Mission();
			return mission;
		}

		public static Mission CreateFromResource(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return null;

			var textAsset = Resources.Load(fileName) as TextAsset;
			if (textAsset == null)
				return null;
			
			var mission = new Mission();
			
			// The raw bytes are kept before parsing so WriteData can write them out later.
			mission.mRawData = new byte[textAsset.bytes.Length];
			textAsset.bytes.CopyTo(mission.mRawData, 0);

			var memoryStream = new MemoryStream(textAsset.bytes);
			using (var reader = new BinaryReader(memoryStream, Encoding.UTF8))
			{
				// The first four bytes hold the format version, which is passed down to every
				// scene reader.
				int version = reader.ReadInt32();
				mission.LoadDataFromResourceFile(reader, version);

			}

			//Assign a new BRGuid
			mission.ReferenceGuid = Guid.NewGuid();
			// Identity and timestamps are new on each load, so loading the same file twice gives
			// two missions with different ReferenceGuid values.
			mission.CreatedOn = DateTime.Now;
			mission.UpdatedOn = DateTime.Now;
			mission.ResourcePath = fileName;

			return mission;
		}

		public void SetParentQuest(Quest quest)
		{
			QuestReferenceGuid = quest.ReferenceGuid;
		}

		private void LoadDataFromResourceFile(BinaryReader reader, int version)
		{
			//Read Quest Name
			QuestName = reader.ReadString();

			//Read Mission Name
			Name = reader.ReadString();

			//Read opening scene
			OpeningScene = MissionScene.ReadCollection(this, reader, version);

			//Read reaction scenes.
			var currentScene = OpeningScene;

			// Each reaction entry is a type byte followed by a scene chain. The chain is read even
			// when the type byte matches no case, so the stream stays aligned for the next entry.
			int reactionSceneCount = reader.ReadInt32();
			for (int i = 0; i < reactionSceneCount; ++i)
			{
				byte reactionType = reader.ReadByte();
				var reactionScene = MissionScene.ReadCollection(this, reader, version);
				// Each reaction chain gets its EndMission command before it is stored.
				InsertSpecialCommandEndMission(reactionScene);
				switch (reactionType)
				{
					case 11:
						EnemyWillEscapeScene = reactionScene;
						break;
					case 12:
						EnemyDidEscapeScene = reactionScene;
						break;
					case 13:
						EnemySurrenderScene = reactionScene;
						break;
					case 14:
						EnemyDestoryedScene = reactionScene;
						break;
					case 15:
						EnemyKilledScene = reactionScene;
						break;
					case 20:
						MissionFailScene = reactionScene;
						break;
					case 21:
						GuestLostScene = reactionScene;
						break;
					case 30:
						MissionSuccessScene = reactionScene;
						break;
					case 31:
						GuestRescuedScene = reactionScene;
						break;
					case 40:
						CountdownStartScene = reactionScene;
						break;
					case 41:
						CountdownPauseScene = reactionScene;
						break;
					case 42:
						CountdownStopScene = reactionScene;
						break;
					case 43:
						CountdownResumeScene = reactionScene;
						break;
					case 44:
						CountdownWillTimeoutScene = reactionScene;
						break;
					case 45:
						CountdownTimeoutScene = reactionScene;
						break;
				}
			}

			// Only when there are no reaction chains does the opening chain get the EndMission
			// command; currentScene still points at OpeningScene here.
			if (reactionSceneCount == 0)
			{
				InsertSpecialCommandEndMission(currentScene);
			}
		}

		/// <summary>
		/// Inserts an EndMission command at the end of a scene chain if it doesn't already have one.
		/// </summary>
		/// <param name="scene">The first scene of the chain.</param>
		public void InsertSpecialCommandEndMission(MissionScene scene)
		{
			// The search starts at the head but tests only the scenes after it, and returns as
			// soon as any later scene is an EndMission command; otherwise the loop stops on the
			// last scene, where the new command is attached.
			var currentScene = scene;

			while (currentScene.Next != null)
			{
				currentScene = currentScene.Next;

				if (currentScene is CommandScene && (currentScene as CommandScene).Command == -4)
				{
					Debug.Log("Mission already has EndMission command");
					return;                                                                    // found an EndMission command, stop
				}
			}

			Debug.Log("Insert EndMission command");
			var commmandScene = new CommandScene(-4);
			currentScene.Next = commmandScene;
		}


		#region ES2

		public void RestoreData(BinaryReader reader, int version)
		{
			// Reads fields in the order WriteData writes them: two 16-byte GUIDs, two Int64
			// DateTime values from ToBinary, the resource path, then a length-prefixed copy of the
			// raw file.
			byte[] guidBytes = reader.ReadBytes(16);
			ReferenceGuid = new Guid(guidBytes);
			guidBytes = reader.ReadBytes(16);
			QuestReferenceGuid = new Guid(guidBytes);
			long createdOn = reader.ReadInt64(), updatedOn = reader.ReadInt64();
			CreatedOn = DateTime.FromBinary(createdOn);
			UpdatedOn = DateTime.FromBinary(updatedOn);
			ResourcePath = reader.ReadString();

			int length = reader.ReadInt32();
			mRawData = reader.ReadBytes(length);
			var memoryStream = new MemoryStream(mRawData);
			// The stored bytes begin with their own version, which replaces the outer version
			// argument when the scenes are rebuilt.
			using (var reader2 = new BinaryReader(memoryStream, Encoding.UTF8))
			{
				int version2 = reader2.ReadInt32();
				LoadDataFromResourceFile(reader2, version2);

			}
		}

		/// <summary>
		/// Any change to this layout has to be mirrored in RestoreData, which reads it back field
		/// by field.
		/// </summary>
		public void WriteData(BinaryWriter writer)
		{
			writer.Write(ReferenceGuid.ToByteArray(), 0, 16);
			writer.Write(QuestReferenceGuid.ToByteArray(), 0, 16);
			long createdOn = CreatedOn.ToBinary(), updatedOn = UpdatedOn.ToBinary();
			writer.Write(createdOn);
			writer.Write(updatedOn);
			writer.Write(ResourcePath);
			int length = mRawData.Length;
			writer.Write(length);
			writer.Write(mRawData, 0, length);
		}

		#endregion
	}
}
