/*
 * Holds one answer: its text, a chain of mission scenes and its condition strings. ValidateSelf
 * checks requirement commands in the scenes against the current game state, and RestoreData reads
 * the answer back from a binary stream.
 */
using System;
using System.IO;
using UnityEngine;

namespace BellaRo
{
	public class MissionAnswer
	{
		public string Answer;
		public string[] Conditions;

		public MissionScene Scene;

		public Mission Mission;

		public MissionAnswer()
		{}

		/// <summary>
		/// Walks the scene chain and checks each command scene whose Command is 651, using its Text
		/// as the requirement key and Value.z as the threshold. The first unmet requirement returns
		/// false, and keys not handled here are ignored.
		/// </summary>
		public bool ValidateSelf()
		{
			//Check if game is in progress.
			if (Game.Current == null)
				return false;

			bool result = true;

			for(MissionScene scene = Scene; scene != null; scene = scene.Next)
			{
				if(scene.SceneType != Settings.MISSION_SCENE_COMMAND)
					continue;

				CommandScene cmdScene = scene as CommandScene;
				if(cmdScene.Command == 651)
				{
					string condition = cmdScene.Text;
					float amount = cmdScene.Value.z;

					if(condition == "min_gold")
					{
						if(Game.Current.CurrentPlayerProfile.Gold < amount)
						{
							result = false;
							break;
						}
					}else if(condition == "min_hull")
					{
						// Remaining hull is Health minus HealthDamages.
						if(Game.Current.Team.Ship.Health - Game.Current.Team.Ship.HealthDamages < amount)
						{
							result = false;
							break;
						}
					}else if(condition == "min_missile")
					{
						if(Game.Current.Team.Missiles < amount)
						{
							result = false;
							break;
						}
					}else if(condition.Contains("hascrew_") || condition.Contains("havecrew_"))
					{
						//e.g. hascrew_Grox
						string[] arr = condition.Split('_');
						// The race code is the segment after the first underscore, compared
						// without case against each on-board crew's race name; the requirement
						// passes if any crew member matches.
						string lowerRaceCode = arr[1].ToLower();
						result = false;

						for(int i = 0; i < Game.Current.Team.CrewsOnBoard.Count; i++)
						{
							Crew c = Game.Current.Team.CrewsOnBoard[i];
							if (c.GetCrewRace().ToString().ToLower() == lowerRaceCode)
							{
								result = true;
								break;
							}
						}

						if(!result)
							break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Mission must be set before this call because it is passed to every scene read. Condition
		/// strings are present only from format version 8, and older data leaves Conditions
		/// unchanged.
		/// </summary>
		public void RestoreData(BinaryReader reader, int version)
		{
			Answer = reader.ReadString();
			Scene = MissionScene.ReadCollection(Mission, reader, version);

			//Read mission conditions
			if (version >= 8)
			{
				int conditionCount = reader.ReadInt32();
				Conditions = new string[conditionCount];
				for (int i = 0; i < conditionCount; ++i)
				{
					Conditions[i] = reader.ReadString();
				}
			}
		}

	}
}
