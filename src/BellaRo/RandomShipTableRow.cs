/*
 * One row of a random ship table. Sorting uses the obsolete RequiredStoryProgress field, and
 * NullRow marks a row with a progress of -1.
 */
using System;

namespace BellaRo
{
	public struct RandomShipTableRow : IComparable<RandomShipTableRow>
	{
		public string TeamName;
		public byte Faction;
		public int Difficulty;

		[Obsolete("RequireShipStoryProgress field will be ignored in Random ship algorithm")]
		public int RequiredStoryProgress;

		[Obsolete("Weight field will be ignored in Random ship algorithm")]
		public float Weight;

		/// <summary>
		/// Sorts by RequiredStoryProgress in ascending order.
		/// </summary>
		public int CompareTo(RandomShipTableRow other)
		{
			return this.RequiredStoryProgress.CompareTo(other.RequiredStoryProgress);
		}

		public static RandomShipTableRow NullRow
		{
			get
			{
				var result = new RandomShipTableRow();
				// A value of -1 sorts a NullRow before every row with a progress of 0 or more.
				result.RequiredStoryProgress = -1;
				return result;
			}
		}
	}
}
