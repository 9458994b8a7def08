namespace BellaRo
{
	/// <summary>
	/// Crew.State values. Idle (7) and Sleep (9) are the numbers Battle and the modules compare
	/// with; state is not saved. Arrived is the state before the first update. The card
	/// controllers name the same states Dead, Sleeping and Burning.
	/// </summary>
	public static class CrewState
	{
		public const byte Arrived = 0;
		public const byte Idle = 7;
		public const byte Infected = 8;
		public const byte Sleep = 9;

		public const byte Dead = Arrived;
		public const byte Sleeping = Sleep;
		public const byte Burning = Infected;
	}
}
