// Stands in for the Parse SDK's ParseUser: sign-up and log-in against the users in ParseStore.
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	[ParseClassName("_User")]
	public class ParseUser : ParseObject
	{
		private static readonly object sLock = new object();
		private static ParseUser sCurrentUser;
		private static int sCurrentUserGeneration = -1;

		[ParseFieldName("username")]
		public string Username
		{
			get { return GetProperty<string>(); }
			set { SetProperty<string>(value); }
		}

		[ParseFieldName("password")]
		public string Password
		{
			private get { return GetProperty<string>(); }
			set { SetProperty<string>(value); }
		}

		public bool IsAuthenticated
		{
			get { return ObjectId != null && CurrentUser != null && CurrentUser.ObjectId == ObjectId; }
		}

		/// <summary>
		/// The signed-in user, as the registered subclass of _User; kept across runs until LogOut.
		/// </summary>
		public static ParseUser CurrentUser
		{
			get
			{
				lock (sLock)
				{
					_ = ParseStore.Folder;
					if (sCurrentUserGeneration != ParseStore.Generation)
					{
						sCurrentUserGeneration = ParseStore.Generation;
						string id = ParseStore.GetSetting("currentUser");
						sCurrentUser = id == null ? null : new ParseQuery<ParseUser>().WhereEqualTo("objectId", id).FirstOrDefaultAsync().Result;
					}
					return sCurrentUser;
				}
			}
		}

		public static ParseQuery<ParseUser> Query { get { return new ParseQuery<ParseUser>(); } }

		public Task SignUpAsync() { return SignUpAsync(CancellationToken.None); }

		public Task SignUpAsync(CancellationToken cancellationToken)
		{
			string username = Username;
			ParseException error = null;
			if (string.IsNullOrEmpty(username))
			{
				error = new ParseException(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
			}
			else if (string.IsNullOrEmpty(Password))
			{
				error = new ParseException(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
			}
			else if (ObjectId != null)
			{
				error = new ParseException(ParseException.ErrorCode.OtherCause, "Cannot sign up a user that already exists.");
			}
			else if (Query.WhereEqualTo("username", username).CountAsync().Result > 0)
			{
				error = new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
			}
			if (error != null) return Task.FromException(error);
			if (cancellationToken.IsCancellationRequested) return Task.FromCanceled(cancellationToken);
			Task save = SaveAsync();
			lock (mData) mData.Remove("password");
			// SetCurrentUser runs whatever the save task's outcome, so a failed save still leaves
			// this user current. The Parse SDK makes a user current only once sign-up succeeds.
			SetCurrentUser(this);
			return save;
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			ParseUser user = Query.WhereEqualTo("username", username).FirstOrDefaultAsync().Result;
			if (user == null || !ParseStore.PasswordMatches(user.ObjectId, password))
			{
				return Task.FromException<ParseUser>(new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password."));
			}
			SetCurrentUser(user);
			return Task.FromResult(user);
		}

		/// <summary>
		/// Only the stored current user is cleared here. The Parse SDK also ends the session on the
		/// server.
		/// </summary>
		public static void LogOut() { SetCurrentUser(null); }

		private static void SetCurrentUser(ParseUser user)
		{
			lock (sLock)
			{
				ParseStore.SetSetting("currentUser", user == null ? null : user.ObjectId);
				sCurrentUser = user;
				sCurrentUserGeneration = ParseStore.Generation;
			}
		}

		/// <summary>
		/// Makes the next CurrentUser read load again, as the newly registered subclass.
		/// </summary>
		internal static void ForgetCurrentUser()
		{
			lock (sLock) sCurrentUserGeneration = -1;
		}
	}
}
