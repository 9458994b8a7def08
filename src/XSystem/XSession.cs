namespace XSystem
{
	/// <summary>
	/// The signed-in session of the web service, whose token goes with every request. The game
	/// never signs in to this service, so there is no current session and requests carry an empty
	/// token.
	/// </summary>
	public class XSession
	{
		private static XSession mCurrent;
		private string mToken;

		public static XSession Current()
		{
			return mCurrent;
		}

		public string Token()
		{
			return mToken;
		}
	}
}
