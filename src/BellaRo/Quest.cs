/*
 * A Quest wraps one bootstrap Mission together with a Guid, created and updated times, and an
 * expiry time. DateTime.MaxValue in the expiry means the quest never expires. The factories load
 * the mission from quest resources. RestoreData and WriteData share one binary layout: a 16-byte
 * Guid, CreatedOn, UpdatedOn, the mission's own data, and then ExpiredTime (read only for versions
 * 54 and later). GetTextDetail renders a mission's scene text. It collects the names of nested
 * missions from command scenes and appends each nested mission's text by loading and rendering it
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Beacon = BellaRo.Beacon;

namespace BellaRo
{
	public class Quest
	{
		protected Mission mBootstrapMission;
		/// <summary>
		/// DateTime.MaxValue here marks a quest that never expires. IsExpirable depends on this.
		/// </summary>
		public DateTime ExpiredTime;

		protected Quest()
		{
		}

		public Guid ReferenceGuid { get; protected set; }

		public string QuestName { get; protected set; }

		public DateTime CreatedOn { get; protected set; }

		public DateTime UpdatedOn { get; protected set; }

		// ---

		public static Quest CreateNewEmptyQuest()
		{
			return new Quest();
		}

		/// <summary>
		/// Sets ExpiredTime to MaxValue, so quests built here never expire unless a caller changes
		/// it. Returns null when neither resource path loads.
		/// </summary>
		public static Quest CreateFromDatabase(string questName)
		{
			Quest result = new Quest();

			result.ReferenceGuid = Guid.NewGuid();

			result.CreatedOn = DateTime.Now;
			result.UpdatedOn = DateTime.Now;
			result.ExpiredTime = DateTime.MaxValue;

			string resourcePath = string.Format("Mission/Quest/{0}", questName);
			Mission bootstrapMission = Mission.CreateFromResource(resourcePath);

			// for compatibility if not found in Quest Database, try load from obsolete database
			if (bootstrapMission == null)
			{
				resourcePath = string.Format("Mission_obsolete/Quest/{0}", questName);
				UnityEngine.Debug.LogWarning("Try create quest from obsolete database: " + resourcePath);
				bootstrapMission = Mission.CreateFromResource(resourcePath);
			}

			if (bootstrapMission == null)
			{
				return null;
			}

			result.mBootstrapMission = bootstrapMission;
			// Links the mission back to this quest before the quest copies the mission's
			// QuestName.
			result.mBootstrapMission.SetParentQuest(result);
			result.QuestName = result.mBootstrapMission.QuestName;

			UnityEngine.Debug.LogFormat(
				"[Quest] create a new quest: {0} with Guid: {1}",
				result.QuestName,
				result.ReferenceGuid.ToString());

			return result;
		}

		public Mission GetBootStrapMission()
		{
			return mBootstrapMission;
		}

		/// <summary>
		/// Any value other than MaxValue counts as expirable, including default(DateTime).
		/// </summary>
		public bool IsExpirable()
		{
			// For Daily/Weekly/Distress
			if (ExpiredTime == DateTime.MaxValue)
			{
				return false;
			}

			return true;
		}

		// ---


		public virtual void RestoreData(BinaryReader reader, int version)
		{
			// The read order must match WriteData exactly, field by field.
			byte[] buffer = reader.ReadBytes(16);
			this.ReferenceGuid = new Guid(buffer);

			long tempCompressTime = reader.ReadInt64();
			this.CreatedOn = DateTime.FromBinary(tempCompressTime);

			tempCompressTime = reader.ReadInt64();
			this.UpdatedOn = DateTime.FromBinary(tempCompressTime);

			// Reuses an existing mission object if one is already set. Otherwise it restores into
			// a new empty mission.
			if (mBootstrapMission == null)
			{
				mBootstrapMission = Mission.CreateEmptyMission();
			}
			mBootstrapMission.RestoreData(reader, version);
			this.QuestName = this.mBootstrapMission.QuestName;

			// Subclasses read an extra Int64 expiry after this method for versions below 54.
			if (version >= 54)
			{
				tempCompressTime = reader.ReadInt64();
				this.ExpiredTime = DateTime.FromBinary(tempCompressTime);
			}
			else
			{
				// Older saves carry no expiry; MaxValue marks the quest as never expiring.
				this.ExpiredTime = DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Always writes the current layout with the expiry last, so the data must be read back
		/// with version 54 or later. mBootstrapMission must be set before this call.
		/// </summary>
		public virtual void WriteData(BinaryWriter writer)
		{
			writer.Write(this.ReferenceGuid.ToByteArray(), 0, 16);

			// ToBinary keeps the DateTime Kind, which FromBinary restores when reading.
			long tempCompressTime = CreatedOn.ToBinary();
			writer.Write(tempCompressTime);

			tempCompressTime = UpdatedOn.ToBinary();
			writer.Write(tempCompressTime);

			mBootstrapMission.WriteData(writer);

			tempCompressTime = ExpiredTime.ToBinary();
			writer.Write(tempCompressTime);
		}

		/// <summary>
		/// Produces "Mission : &lt;name&gt;" followed by one "## &lt;SceneName&gt;" section for
		/// each non-null outcome scene. Each nested mission then follows after a separator line.
		/// Nested mission names are deduplicated within this mission before loading.
		/// </summary>
		public static string GetTextDetail(Mission mission)
		{
			string result = string.Empty;

			result += "Mission : " + mission.Name + "\n";

			List<string> nextedMissionNames = new List<string>();

			Dictionary<string, MissionScene> scenesWillBeConverted = new Dictionary<string, MissionScene>();
			if (mission.OpeningScene != null)
			{
				scenesWillBeConverted.Add("OpeningScene", mission.OpeningScene);
			}
			if (mission.EnemyDestoryedScene != null)
			{
				scenesWillBeConverted.Add("EnemyDestroyScene", mission.EnemyDestoryedScene);
			}
			if (mission.EnemyDidEscapeScene != null)
			{
				scenesWillBeConverted.Add("EnemyDidEscapeScene", mission.EnemyDidEscapeScene);
			}
			if (mission.EnemyKilledScene != null)
			{
				scenesWillBeConverted.Add("EnemyKilledScene", mission.EnemyKilledScene);
			}
			if (mission.EnemySurrenderScene != null)
			{
				scenesWillBeConverted.Add("EnemySurrenderScene", mission.EnemySurrenderScene);
			}
			if (mission.EnemyWillEscapeScene != null)
			{
				scenesWillBeConverted.Add("EnemyWillEscapeScene", mission.EnemyWillEscapeScene);
			}
			if (mission.GuestLostScene != null)
			{
				scenesWillBeConverted.Add("GuestLostScene", mission.GuestLostScene);
			}
			if (mission.GuestRescuedScene != null)
			{
				scenesWillBeConverted.Add("GuestRescuedScene", mission.GuestRescuedScene);
			}

			foreach (var kvp in scenesWillBeConverted)
			{
				var missionScene = kvp.Value;

				result += "\n## " + kvp.Key + "\n";

				string[] nested = null;
				result += GetTextDetailInMissionScene(missionScene, out nested);

				if (nested != null)
				{
					for (int i = 0; i < nested.Length; i++)
					{
						string item = nested[i];
						// Keeps only the part of the name before the first '@'. For example,
						// "Ambush@2" becomes "Ambush".
						if (item.Contains("@"))
						{
							item = item.Split(new char[] { '@' })[0];
						}

						if (!nextedMissionNames.Contains(item))
						{
							nextedMissionNames.Add(item);
						}
					}
				}
			}

			for (int i = 0; i < nextedMissionNames.Count; i++)
			{
				string nestedMissionName = nextedMissionNames[i];
				// Nested missions are looked up under the outer mission's QuestName folder,
				// "Mission/<QuestName>/<name>".
				string ResourcePath = string.Format("Mission/{0}/{1}", mission.QuestName, nestedMissionName);
				Mission nestedMission = Mission.CreateFromResource(ResourcePath);
				result += "\n===============================================\n";
				// The recursive call also appends any missions that are nested inside the nested
				// mission.
				result += GetTextDetail(nestedMission);
			}

			return result;
		}

		public void ForceChangeCreatedOn(DateTime newCreatedOn)
		{
			CreatedOn = newCreatedOn;
		}

		public void ForceSetReferenceGuid(Guid guid)
		{
			ReferenceGuid = guid;
		}

		// --- private Function

		private static string GetTextDetailInMissionScene(MissionScene scene, out string[] nestedMissionNames)
		{
			string result = string.Empty;

			if (scene == null)
			{
				nestedMissionNames = null;
				return result;
			}

			List<string> nextedMissionNames = new List<string>();

			while (scene != null)
			{
				if (scene.SceneType == GameConstant.SceneType.TextScene)
				{
					// The cast is chosen by the SceneType byte, not by a runtime type test.
					TextScene textScene = scene as TextScene;
					result += textScene.Text + "\n";
				}
				else if (scene.SceneType == GameConstant.SceneType.QuestionScene)
				{
					QuestionScene questionScene = scene as QuestionScene;
					result += "Question: " + questionScene.Question + "\n";
					for (int i = 0; i < questionScene.Answers.Length; i++)
					{
						result += "Answer " + (i + 1) + "\n";
						result += questionScene.Answers[i].Answer + "\n";

						string[] nested = null;
						result += GetTextDetailInMissionScene(questionScene.Answers[i].Scene, out nested);

						if (nested != null)
						{
							for (int j = 0; j < nested.Length; j++)
							{
								string item = nested[j];
								if (!nextedMissionNames.Contains(item))
								{
									nextedMissionNames.Add(item);
								}
							}
						}
					}

				}
				else if (scene.SceneType == GameConstant.SceneType.CommandScene)
				{
					CommandScene commandScene = scene as CommandScene;
					if (commandScene.Command == 51 ||
						commandScene.Command == 2)
					{
						string newMissionName = commandScene.Text;
						if (!nextedMissionNames.Contains(newMissionName))
						{
							nextedMissionNames.Add(newMissionName);
						}
					}
				}

				scene = scene.Next;
			}

			nestedMissionNames = nextedMissionNames.ToArray();

			return result;
		}
	}
}
