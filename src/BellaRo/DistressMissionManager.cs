/*
 * Schedules distress missions through MissionManager. Update does anything only once overall
 * progress passes 5.25. While not waiting, it spawns a quest whenever no distress mission is
 * active. After ReportDistressMissionDone sets the waiting flag, it spawns again only once the
 * stored time has passed. SpawnDistressMission sets the next time and clears the flag only when a
 * quest was actually added, and an expired mission triggers an immediate respawn. Save and Load
 * keep the time and the flag in a per-user file.
 */
using UnityEngine;
using System;
using System.IO;

namespace BellaRo
{

	public class DistressMissionManager
	{
		static DistressMissionManager mInstance;
	
		DateTime mTimeUntilNextMission;
		bool mWaitingForNextMission;
			
		System.TimeSpan mTimeSpanUntilNextMission;

		DistressMissionManager()
		{
			mTimeUntilNextMission = DateTime.Now;
			mWaitingForNextMission = false;
		}		
		
		
		public static DistressMissionManager Instance
		{
			get{
				if(mInstance == null)
				{
					mInstance = new DistressMissionManager();	
				}
				
				return mInstance;
			}
		}
		
		private void SpawnDistressMission()
		{
			// Random.Range with ints excludes the upper bound, so this is 6 or 7 times 60, i.e.
			// 360 or 420. The same number goes to AddDailyQuestByRandom and is used as minutes, so
			// the next mission is due 6 or 7 hours after this spawn, not after completion.
			int extraWaitDuration = UnityEngine.Random.Range(6, 8) * 60;
			if(MissionManager.Current.AddDailyQuestByRandom(extraWaitDuration) != null)
			{
				mWaitingForNextMission = false;
				mTimeUntilNextMission = DateTime.Now.AddMinutes(extraWaitDuration);
			}
		}

		public void ReportDistressMissionDone()
		{
			mWaitingForNextMission = true;
		}
		
		public void ReportDistressMissionIsExpired()
		{
			SpawnDistressMission();
		}
		
		public void Update(float deltaTime)
		{	
			
			if(Game.Current.CurrentPlayerProfile.OverallProgress > 5.25f )
			{
				if(!mWaitingForNextMission)
				{
					if(Game.Current != null && GalaxyController.Current != null)
					{	
						
						if(MissionManager.Current.GetTotalDistressActive()<=0)
						{
							SpawnDistressMission();
						}
					}
				}
				else
				{
					
					bool isTimeUp = false;
					
					mTimeSpanUntilNextMission = GetTimeLeft();
					
					
					if(mTimeSpanUntilNextMission.TotalSeconds <= 0)
					{
						isTimeUp = true;
					}
					else
					{
						// A remaining time above 1.5 days cannot come from SpawnDistressMission's
						// 6–7 hour offset, so it is logged and treated as elapsed.
						if(mTimeSpanUntilNextMission.TotalDays > 1.5f)
						{	
							Debug.Log("Something wrong in Time settings of Distress Mission");
							isTimeUp = true;
						}
					}
					
					if(isTimeUp)
					{
						if(Game.Current != null && GalaxyController.Current != null)
						{
							SpawnDistressMission();
						}
					}
					
				}
			}
			
		}
		
		System.TimeSpan GetTimeLeft()
		{				
			System.TimeSpan timeDifference = mTimeUntilNextMission.Subtract(DateTime.Now);
			
			// Targets in the past clamp to zero, so callers never see a negative span.
			if(timeDifference.TotalMilliseconds < 0)
			{
				timeDifference = new TimeSpan(0,0,0);
			}

			return timeDifference;
		}
		
		
		public void Save()
		{
			
			string path = string.Empty;
			
			path = FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);		
			
			path = Path.Combine(path, "DistressManager.dat");
			
			using (BinaryWriter writeOut = new BinaryWriter(File.Open(path, FileMode.Create)))
			{
				// Field order is an int marker, the DateTime from ToBinary as Int64, then the
				// bool, and Load reads them back in exactly this order.
				int magicBit = 74;
				writeOut.Write(magicBit);
				long timeUntilNextMission = this.mTimeUntilNextMission.ToBinary();
				writeOut.Write(timeUntilNextMission);
				writeOut.Write(this.mWaitingForNextMission);
			}
		}
		
		
		public void Load()
		{
			string path = string.Empty;
			
			path = FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);			
			path = Path.Combine(path, "DistressManager.dat");
			
			
			
			// Without the file, the current in-memory time and flag are kept unchanged.
			if(File.Exists(path))
			{
			
				using (BinaryReader readIn = new BinaryReader(File.Open(path, FileMode.Open)))
				{
					int magicBit = readIn.ReadInt32();
					
					long timeUntilNextMission = readIn.ReadInt64();
					mTimeUntilNextMission = DateTime.FromBinary(timeUntilNextMission);
					
					mWaitingForNextMission = readIn.ReadBoolean();
				}
			}
			else
			{
				Debug.Log("No Distress.dat Exist");
				
				return;
			}
		}
	}
}
