/*
 * Builds mysterious-ship quests from quest mission resources and reports their remaining time.
 * CreateFromDatabase tries "Mission/Quest/" and then "Mission_obsolete/Quest/", returning null if
 * neither loads. The private constructor leaves the two static factories as the only way to create
 * an instance. Saves older than version 54 carry an expiry value after the base data, and
 * RestoreData reads it.
 */
using System;
using System.IO;
using Beacon = BellaRo.Beacon;

namespace BellaRo
{
	public class MysteriousShipQuest : Quest
	{
		private MysteriousShipQuest()
		{
		}

		public static new MysteriousShipQuest CreateNewEmptyQuest()
		{
			return new MysteriousShipQuest();
		}

		/// <summary>
		/// ExpiredTime is not assigned here. It keeps whatever value a new instance starts with.
		/// </summary>
		public static new MysteriousShipQuest CreateFromDatabase(string questName)
		{
			MysteriousShipQuest result = new MysteriousShipQuest();

			result.ReferenceGuid = Guid.NewGuid();

			result.CreatedOn = DateTime.Now;
			result.UpdatedOn = DateTime.Now;

			string resourcePath = string.Format("Mission/Quest/{0}", questName);
			UnityEngine.Debug.Log("Create Mysterious quest from database: " + resourcePath);

			Mission bootstrapMission = Mission.CreateFromResource(resourcePath);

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
			// Links the mission back to this quest before the quest copies the mission's
			// QuestName.
			result.mBootstrapMission.SetParentQuest(result);
			result.QuestName = result.mBootstrapMission.QuestName;

			return result;
		}

		public System.TimeSpan GetTimeLeftAsTimeSpan()
		{
			return this.ExpiredTime.Subtract(DateTime.Now);
		}

		public string GetTimeLeftAsString()
		{
			var timeSpan = this.ExpiredTime.Subtract(DateTime.Now);

			// Uses Hours, Minutes and Seconds only, so whole days are dropped. For example, 1 d 0
			// h 30 m gives "00:30:00".
			string result = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);

			return result;
		}

		// ---

		public override void RestoreData(BinaryReader reader, int version)
		{
			base.RestoreData(reader, version);

			// For these older versions the base reader has already set ExpiredTime to MaxValue.
			// The Int64 stored after the base data replaces it.
			if (version < 54)
			{
				long tempCompressTime = reader.ReadInt64();
				this.ExpiredTime = DateTime.FromBinary(tempCompressTime);
			}
		}

		/// <summary>
		/// The base writer already appends the expiry, matching the version 54 and later read path.
		/// </summary>
		public override void WriteData(BinaryWriter writer)
		{
			base.WriteData(writer);
		}
	}
}
