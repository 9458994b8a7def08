/*
 * Keeps a list of ship rows (team name, faction, difficulty, required story progress, weight) and
 * picks a random team name from the rows that match given filters. Two methods pick uniformly
 * among rows of one faction, with an optional inclusive difficulty range. The two methods whose
 * names start with `Obsolete_` also filter by story progress; one widens the lower difficulty
 * bound until it finds a match, and the other picks by weight across three difficulty bands.
 * `Save` and `Load` store the rows in a binary file using the same field order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo
{
	// 隨機生成戰艦的對照表
	public class RandomShipTable
	{
		/// <summary>
		/// The three band shares add up to 1.0, so the middle band gets twice the share of each
		/// outer band before row weights apply.
		/// </summary>
		private const float DIFFICULTY_LEVEL_LOWER_BOUND_CHANCE = 0.25f;
		private const float DIFFICULTY_LEVEL_MID_BOUND_CHANCE = 0.5f;
		private const float DIFFICULTY_LEVEL_UPPER_BOUND_CHANCE = 0.25f;

		private List<RandomShipTableRow> mRows;

		public RandomShipTable()
		{
			mRows = new List<RandomShipTableRow>(100);
		}

		public int Count
		{
			get
			{
				return mRows.Count;
			}
		}

		// 清除所有資料
		public void Clear()
		{
			mRows.Clear();
		}

		// 加入一行新的資料
		public void AddRow(RandomShipTableRow row)
		{
			mRows.Add(row);
		}

		/// <summary>
		/// Returns the first row with that team name and true; otherwise it outputs `NullRow` and
		/// returns false.
		/// </summary>
		public bool FindRowByTeamName(string teamName, out RandomShipTableRow row)
		{
			foreach (var tmpRow in mRows)
			{
				if (tmpRow.TeamName == teamName)
				{
					row = tmpRow;
					return true;
				}
			}

			row = RandomShipTableRow.NullRow;
			return false;
		}

		/// <summary>
		/// The faction must match exactly; there is no wildcard value here. With no matching row
		/// the method returns an empty string, not a default ship.
		/// </summary>
		public string RandomShip(byte faction)
		{
			List<int> candidates = new List<int>();
			for (int i = 0; i < mRows.Count; i++)
			{
				if (mRows[i].Faction == faction)
				{
					candidates.Add(i);
				}
			}

			if (candidates.Count == 0)
			{
				return string.Empty;
			}

			// The integer overload of `Random.Range` excludes the maximum, so every candidate from
			// 0 to Count-1 can be picked with equal chance.
			int targetIndex = UnityEngine.Random.Range(0, candidates.Count);
			targetIndex = candidates[targetIndex];
			return mRows[targetIndex].TeamName;
		}

		public string RandomShip(byte faction, int minDifficult, int maxDifficult)
		{
			List<int> candidates = new List<int>();
			for (int i = 0; i < mRows.Count; i++)
			{
				if (mRows[i].Faction == faction)
				{
					// Both difficulty bounds are inclusive: min 3 and max 3 selects only rows of
					// difficulty 3.
					if (mRows[i].Difficulty >= minDifficult && mRows[i].Difficulty <= maxDifficult)
					{
						candidates.Add(i);
					}
				}
			}

			if (candidates.Count == 0)
			{
				return string.Empty;
			}

			int targetIndex = UnityEngine.Random.Range(0, candidates.Count);
			targetIndex = candidates[targetIndex];
			return mRows[targetIndex].TeamName;
		}


		/// <summary>
		/// Example: level 5, `lowerRange` 1, `higherRange` 2 first searches difficulty 4–7. If
		/// nothing matches, it tries 3–7, then 2–7, then 1–7. If `level - lowerRange` is already
		/// below 1, no search runs and the default ship is used.
		/// </summary>
		public string Obsolete_RandomShipWithRange(
			int storyProgress,
			int level,
			int lowerRange,
			int higherRange,
			byte faction)
		{
			storyProgress = Mathf.Max(0, storyProgress);

			int dLevel = level - lowerRange;
			int uLevel = level + higherRange;
			string teamName = string.Empty;
			List<RandomShipTableRow> candidates = new List<RandomShipTableRow>();
			while (dLevel >= 1)
			{
				for (int i = 0; i < mRows.Count; i++)
				{
					// A faction of 0 disables the faction filter, so rows of every faction are
					// considered.
					if (faction != 0)  // 指定陣營的時候檢查陣營
					{
						if (faction != mRows[i].Faction)
						{
							continue;
						}
					}

					if (mRows[i].RequiredStoryProgress > storyProgress)
					{
						continue;
					}

					if (mRows[i].Difficulty >= dLevel && mRows[i].Difficulty <= uLevel)
					{
						candidates.Add(mRows[i]);
					}
				}

				if (candidates.Count > 0)
				{
					int ri = UnityEngine.Random.Range(0, candidates.Count);
					teamName = candidates[ri].TeamName;
					break;
				}

				dLevel--;
			}

			// Only the three named factions have a default ship; any other faction returns an
			// empty string after the warning.
			if (string.IsNullOrEmpty(teamName))
			{
				if (faction == Settings.SHIP_FACTION_PIRATE)
				{
					teamName = "RD-PS-104";
				}
				else if (faction == Settings.SHIP_FACTION_REBEL)
				{
					teamName = "RD-RS-102";
				}
				else if (faction == Settings.SHIP_FACTION_WOLF)
				{
					teamName = "RD-WS-101";
				}
				UnityEngine.Debug.LogWarning("Cannot random ship from Table[RandomShipWithRange]. Use default ship: " + teamName);
			}
			return teamName;
		}

		/// <summary>
		/// Rows are weighted by their own Weight times the share of the band they fall in. Negative
		/// story progress and level are clamped to 0 first.
		/// </summary>
		public string Obsolete_RandomShip(int storyProgress, int level, byte faction = 0)
		{
			storyProgress = Mathf.Max(0, storyProgress);

			#region 整理出機率, 挑選出可供隨機的資料範圍

			level = Mathf.Max(0, level);
			List<CalculationPair>[] datas = new List<CalculationPair>[3];
			datas[0] = new List<CalculationPair>(10);
			datas[1] = new List<CalculationPair>(10);
			datas[2] = new List<CalculationPair>(10);
			for (int i = 0; i < mRows.Count; i++)
			{
				RandomShipTableRow row = mRows[i];

				if (row.RequiredStoryProgress > storyProgress)  //故事功能是解鎖的
				{
					continue;
				}

				if (faction != 0)  // 指定陣營的時候檢查陣營
				{
					if (faction != row.Faction)
					{
						continue;
					}
				}

				// Example: level 5 gives a lower band of difficulty 2–3, a middle band of 4–6 and
				// an upper band of 7–8. A difficulty of 1 or 9 falls in no band and is never
				// picked. The bands do not overlap, so a row gets at most one scaled entry.
				if (row.Difficulty >= level - 3 && row.Difficulty <= level - 2)  // 降低兩級
				{
					datas[0].Add(new CalculationPair(i, row.Weight));
				}

				if (row.Difficulty >= level - 1 && row.Difficulty <= level + 1)  // 當前等級
				{
					datas[1].Add(new CalculationPair(i, row.Weight));
				}

				if (row.Difficulty >= level + 2 && row.Difficulty <= level + 3)  // 提昇兩級
				{
					datas[2].Add(new CalculationPair(i, row.Weight));
				}
			}

			List<CalculationPair> combine = new List<CalculationPair>(100);
			float totalWeight = 0.0f;
			for (int p = 0; p < 3; p++)
			{
				int pct = datas[p].Count;
				float weightPct = 1.0f;
				if (p == 0)
				{
					weightPct = DIFFICULTY_LEVEL_LOWER_BOUND_CHANCE;
				}
				else if (p == 1)
				{
					weightPct = DIFFICULTY_LEVEL_MID_BOUND_CHANCE;
				}
				else if (p == 2)
				{
					weightPct = DIFFICULTY_LEVEL_UPPER_BOUND_CHANCE;
				}

				for (int i = 0; i < pct; i++)
				{
					int actualIndex = datas[p][i].Index;
					// Example: a middle-band row with weight 4 becomes 2.0, and a lower-band row
					// with weight 4 becomes 1.0. With only those two rows, the total is 3.0 and
					// the middle row wins two times in three.
					float actualWeight = datas[p][i].Weight * weightPct;
					totalWeight += actualWeight;
					combine.Add(new CalculationPair(actualIndex, actualWeight));
				}
			}
			#endregion

			#region 拿出範圍資料進行 random
			// Knuth shuffle algorithm
			int j = combine.Count;
			while (j > 1)
			{
				j--;
				// The upper bound `j + 1` is exclusive, so k ranges over 0..j inclusive, which the
				// swap step needs.
				int k = UnityEngine.Random.Range(0, (j + 1));
				var temp = combine[k];
				combine[k] = combine[j];
				combine[j] = temp;
			}

			string teamName = string.Empty;
			// Subtracts weights in shuffled order until the running value reaches zero or below; a
			// draw of exactly 0 picks the first entry. If no row qualified, `combine` is empty,
			// `teamName` stays empty and the default below applies.
			float randWeight = UnityEngine.Random.Range(0, totalWeight);
			for (int i = 0; i < combine.Count; i++)
			{
				randWeight -= combine[i].Weight;
				if (randWeight <= 0)
				{
					teamName = mRows[combine[i].Index].TeamName;
					break;
				}
			}
			#endregion

			if (string.IsNullOrEmpty(teamName))
			{
				if (faction == Settings.SHIP_FACTION_PIRATE)
				{
					teamName = "RD-PS-104";
				}
				else if (faction == Settings.SHIP_FACTION_REBEL)
				{
					teamName = "RD-RS-102";
				}
				else if (faction == Settings.SHIP_FACTION_WOLF)
				{
					teamName = "RD-WS-101";
				}
				UnityEngine.Debug.LogWarning("Cannot random ship from Table[RandomShip]. Use default ship: " + teamName);
			}
			return teamName;
		}

		public void SortByRequireStoryProgress()
		{
			mRows.Sort();
		}

		/// <summary>
		/// File layout: an int marker, the row count, then for each row the team name, required
		/// story progress, weight, faction and difficulty. `Load` must read these in exactly this
		/// order.
		/// </summary>
		public void Save(string path)
		{
			UnityEngine.Debug.Log("Save Random ship table to " + path);

			int n = mRows.Count;
			using (System.IO.BinaryWriter writer =
				new System.IO.BinaryWriter(System.IO.File.Open(path, System.IO.FileMode.Create)))
			{
				writer.Write((int)'J');
				writer.Write(n);
				for (int i = 0; i < n; i++)
				{
					RandomShipTableRow row = mRows[i];
					writer.Write(row.TeamName);
					writer.Write(row.RequiredStoryProgress);
					writer.Write(row.Weight);
					writer.Write(row.Faction);
					writer.Write(row.Difficulty);

					UnityEngine.Debug.Log(string.Format("[{0}] {1} {2}",
						row.TeamName, row.Faction, row.Difficulty));
				}
			}
		}

		/// <summary>
		/// Clears the current rows first, so the table holds only the file's rows afterwards.
		/// </summary>
		public void Load(string path)
		{
			UnityEngine.Debug.Log("Load Random ship table from " + path);

			mRows.Clear();
			System.Text.StringBuilder log = new System.Text.StringBuilder();
			using (System.IO.BinaryReader reader =
				new System.IO.BinaryReader(System.IO.File.Open(path, System.IO.FileMode.Open)))
			{
				// Reads past the leading marker int so that the row count comes next.
				int k = reader.ReadInt32();

				int n = reader.ReadInt32();
				for (int i = 0; i < n; i++)
				{
					RandomShipTableRow row = new RandomShipTableRow();
					row.TeamName                = reader.ReadString();
					row.RequiredStoryProgress   = reader.ReadInt32();
					row.Weight                  = reader.ReadSingle();
					row.Faction                 = reader.ReadByte();
					row.Difficulty              = reader.ReadInt32();
					AddRow(row);
				}
			}
			// The rows are ordered by `RandomShipTableRow`'s default comparison.
			SortByRequireStoryProgress();
			UnityEngine.Debug.Log(log.ToString());
		}

		/// <summary>
		/// Pairs a row index with a weight, which may be already scaled by a band share, so the
		/// shuffle and weighted pick can refer back to `mRows`.
		/// </summary>
		private struct CalculationPair
		{
			public int Index;
			public float Weight;

			public CalculationPair(int index, float weight)
			{
				Index = index;
				Weight = weight;
			}
		}
	}
}
