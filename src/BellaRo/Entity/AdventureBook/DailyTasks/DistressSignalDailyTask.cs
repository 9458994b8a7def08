/*
 * Represents a single-visit daily task tied to the first daily quest held by
 * MissionManager.Current. Completion is a single flag, set by MarkAsAlreadyVisitDistressSignal or
 * ForceCompleted, and it is saved after the base record. The quest itself and its expiry live in
 * MissionManager, not here. Reset replaces that quest and clears the flag.
 */
using System;
using System.IO;

using BellaRo.Entity.AdventureBook.Data;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class DistressSignalDailyTask : BaseDailyTask{
    private bool mAlreadyVisited;

    public DistressSignalDailyTask(AdventureBookReward reward) {
      this.mAlreadyVisited = false;
      this.mReward = new AdventureBookReward();
      this.mReward.CopyFrom(reward);
    }

    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.DistressSignal;
      }
    }

    public override float GetProgressInPercent() {
      return this.mAlreadyVisited ? 100f : 0f;
    }

    /// <summary>
    /// The task is valid once it has been visited, or while a daily quest still exists to visit.
    /// </summary>
    public override bool IsValid() {
      bool result = false;
      if (IsCompleted() || MissionManager.Current.GetFirstDailyQuest() != null) {
        result = true;
      }
      return result;
    }

    public override bool IsCompleted() {
      return this.mAlreadyVisited;
    }

    public override void ForceCompleted() {
      this.mAlreadyVisited = true;
    }

    public void Reset() {
      // Drops any current quest first, so that a single first daily quest is left after the new
      // one is added.
      DailyQuest quest = MissionManager.Current.GetFirstDailyQuest();
      if (quest != null) {
        MissionManager.Current.RemoveDailyQuest(quest);
      }

      // The random lifetime of 12 to 24 hours is capped at the time left shared by daily tasks, so
      // the quest does not outlast them. For example, 18.5 hours with 10 hours left becomes 10
      // hours, which floors to 600 minutes.
      TimeSpan commonExpiredTime = AdventureBookManager.Instance.DailyTask_GetCommonTimeLeft();
      float expiredTimeInHours = UnityEngine.Random.Range(12f, 24f);

      if (expiredTimeInHours > commonExpiredTime.TotalHours) {
        expiredTimeInHours = (float)commonExpiredTime.TotalHours;
      }

      int expiredTimeInMinute = Mathf.FloorToInt(expiredTimeInHours * 60f);
      MissionManager.Current.AddDailyQuestByRandom(expiredTimeInMinute);

      this.mAlreadyVisited = false;
    }

    /// <summary>
    /// Time left comes from the quest rather than from the base task, and is zero when no quest
    /// exists.
    /// </summary>
    public override TimeSpan GetTimeLeft() {
      DailyQuest quest = MissionManager.Current.GetFirstDailyQuest();
      if (quest == null) {
        return new TimeSpan(0, 0, 0);
      }
      return quest.GetTimeLeftAsTimeSpan();
    }

    public override void Update(float deltaTime) {
      base.Update(deltaTime);
    }

    internal override void WriteData(BinaryWriter writer) {
      base.WriteData(writer);
      // Only the visited flag is written; the quest's own state is not part of this record.
      writer.Write(this.mAlreadyVisited);
    }

    internal override void RestoreData(BinaryReader reader, int version) {
      base.RestoreData(reader, version);
      this.mAlreadyVisited = reader.ReadBoolean();
    }

    public void MarkAsAlreadyVisitDistressSignal() {
      this.mAlreadyVisited = true;
    }
  }
}
