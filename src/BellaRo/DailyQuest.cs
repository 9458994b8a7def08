/*
 * Builds quest objects from quest mission resources and reports how long they have until they
 * expire. CreateFromDatabase first tries the "Mission/Quest/" resource path, then the
 * "Mission_obsolete/Quest/" path, and returns null if neither loads. Older saves also carry an
 * extra expiry value that is read here.
 */
using System;
using System.IO;
using Beacon = BellaRo.Beacon;

namespace BellaRo
{
	public class DailyQuest : Quest
	{
		private DailyQuest()
		{
		}

		public static new DailyQuest CreateNewEmptyQuest()
		{
			return new DailyQuest();
		}

		/// <summary>
		/// ExpiredTime is not assigned here. It keeps whatever value a new instance starts with.
		/// </summary>
		public static new DailyQuest CreateFromDatabase(string questName)
		{
			DailyQuest result = new DailyQuest();

			result.ReferenceGuid = Guid.NewGuid();

			result.CreatedOn = DateTime.Now;
			result.UpdatedOn = DateTime.Now;

			string resourcePath = string.Format("Mission/Quest/{0}", questName);
			UnityEngine.Debug.Log("Create Daily quest from database: " + resourcePath);
			Mission bootstrapMission = Mission.CreateFromResource(resourcePath);

			// for compatibility if not found in Quest Database, try load from obsolete database
			if (bootstrapMission == null)
			{
				resourcePath = string.Format("Mission_obsolete/Quest/{0}", questName);
				UnityEngine.Debug.LogWarning("Create Daily quest from obsolete database: " + resourcePath);
				bootstrapMission = Mission.CreateFromResource(resourcePath);
			}

			if (bootstrapMission == null)
			{
				return null;
			}

			result.mBootstrapMission = bootstrapMission;
			// Links the loaded mission back to this quest before the quest takes its name from the
			// mission.
			result.mBootstrapMission.SetParentQuest(result);
			result.QuestName = result.mBootstrapMission.QuestName;

			return result;
		}

		public TimeSpan GetTimeLeftAsTimeSpan()
		{
			return this.ExpiredTime.Subtract(DateTime.Now);
		}

		public string GetTimeLeftAsString()
		{
			var timeSpan = this.ExpiredTime.Subtract(DateTime.Now);

			// Days are dropped from the text. For example, 1 day 2 h 3 m 4 s left gives
			// "02:03:04". After expiry the parts turn negative, such as "-00:-05:00".
			string result = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);

			return result;
		}

		// ---


		public override void RestoreData(BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);

			// For saves older than 54, the base reader has already set ExpiredTime to MaxValue.
			// These saves keep the expiry as an Int64 after the base data, so this read overrides
			// it.
			if (version < 54)
			{
				long tempCompressTime = reader.ReadInt64();
				this.ExpiredTime = DateTime.FromBinary(tempCompressTime);
			}
		}

		public override void WriteData(BinaryWriter writer)
		{
			// The base writer puts the expiry last, in the version 54 and later layout, so no
			// extra field is written here.
			base.WriteData(writer);
		}

	}
}
