// Stands in for the Parse SDK's files, installation, cloud functions, push and errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			OtherCause = -1,
			InternalServerError = 1,
			ConnectionFailed = 100,
			ObjectNotFound = 101,
			InvalidFileName = 122,
			ScriptFailed = 141,
			UsernameMissing = 200,
			PasswordMissing = 201,
			UsernameTaken = 202
		}

		public ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause) { Code = code; }

		public ErrorCode Code { get; private set; }
	}

	public class ParseUploadProgressEventArgs : EventArgs
	{
		public double Progress { get; set; }
	}

	/// <summary>
	/// A saved file is copied into the store's folder; its Url is that copy's file:// address.
	/// </summary>
	public class ParseFile
	{
		private readonly byte[] mData;

		public ParseFile(string name, byte[] data, string mimeType = null)
		{
			Name = name;
			mData = data;
		}

		internal ParseFile(string name, Uri url) : this(name, (byte[])null) { Url = url; }

		public string Name { get; private set; }

		public Uri Url { get; private set; }

		public Task SaveAsync() { return SaveAsync(null); }

		public Task SaveAsync(IProgress<ParseUploadProgressEventArgs> progress, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (Url != null) return Task.CompletedTask;
			try
			{
				string folder = Path.Combine(ParseStore.Folder, "files");
				Directory.CreateDirectory(folder);
				string storedName = "tfss-" + ParseStore.NewId() + "-" + Path.GetFileName(Name);
				string path = Path.Combine(folder, storedName);
				File.WriteAllBytes(path, mData ?? new byte[0]);
				Name = storedName;
				Url = new Uri(path);
			}
			catch (Exception e)
			{
				return Task.FromException(new ParseException(ParseException.ErrorCode.InvalidFileName, e.Message, e));
			}
			if (progress != null) progress.Report(new ParseUploadProgressEventArgs { Progress = 1.0 });
			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// This device's installation record; the first one saved in the store is reused on later runs.
	/// </summary>
	[ParseClassName("_Installation")]
	public class ParseInstallation : ParseObject
	{
		private static ParseInstallation sCurrent;
		private static int sGeneration;

		public static ParseInstallation CurrentInstallation
		{
			get
			{
				_ = ParseStore.Folder;
				if (sCurrent == null || sGeneration != ParseStore.Generation)
				{
					sGeneration = ParseStore.Generation;
					sCurrent = new ParseQuery<ParseInstallation>().FirstOrDefaultAsync().Result;
					if (sCurrent == null)
					{
						sCurrent = new ParseInstallation();
						sCurrent["installationId"] = Guid.NewGuid().ToString();
						sCurrent["deviceType"] = "desktop";
					}
				}
				return sCurrent;
			}
		}

		[ParseFieldName("deviceToken")]
		public string DeviceToken
		{
			get { return GetProperty<string>(); }
			set { SetProperty<string>(value); }
		}
	}

	/// <summary>
	/// No cloud code runs here: every call faults as Parse does for an undefined function.
	/// </summary>
	public static class ParseCloud
	{
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			return Task.FromException<T>(new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\""));
		}
	}

	public class ParsePushNotificationEventArgs : EventArgs
	{
		public ParsePushNotificationEventArgs(string stringPayload) { StringPayload = stringPayload; }

		public string StringPayload { get; private set; }
	}

	/// <summary>
	/// There is no push service here, so the event never fires.
	/// </summary>
	public static class ParsePush
	{
		public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;
	}
}
