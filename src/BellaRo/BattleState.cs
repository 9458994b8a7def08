/*
 * Gives Captain's state bytes battle names; each constant equals its Captain value, and
 * READY_TO_ESCAPE is Captain.STATE_WILL_ESCAPE.
 */
namespace BellaRo
{
	/// <summary>
	/// Captain states (Captain.STATE_*).
	/// </summary>
	public static class BattleState
	{
		public const byte NEUTRAL = Captain.STATE_NEUTRAL;
		public const byte HOSTILE = Captain.STATE_HOSTILE;
		public const byte READY_TO_ESCAPE = Captain.STATE_WILL_ESCAPE;
		public const byte ESCAPED = Captain.STATE_ESCAPED;
		public const byte SURRENDER = Captain.STATE_SURRENDER;
	}
}
