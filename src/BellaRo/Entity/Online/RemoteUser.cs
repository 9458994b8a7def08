/*
 * Extends the Parse user record with profile, platform-ID, friend-list and backup columns, and
 * adds an anonymous mode and a local binary cache. CreateAnonymousUser builds an unsaved user
 * carrying the anonymous username, IsAnonymous checks for it, and SignUpAsync refuses such users
 * before deferring to the base sign-up. SaveToLocalUserData and LoadFromLocalUserData write and
 * read a fixed-order record, so a change to one method's field order must be mirrored in the
 * other.
 */
using System;
using Parse;
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;
using System.IO;

namespace BellaRo.Entity.Online
{
    /// <summary>
    /// Binds this subclass to Parse's built-in user class, so each typed property reads the "_User"
    /// column named by its ParseFieldName.
    /// </summary>
    [ParseClassName("_User")]
    public class RemoteUser : ParseUser
    {
        [ParseFieldName("display_name")]
        public string DisplayName
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("apl_gamecenter_id")]
        public string AppleGameCenterID
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("goog_play_id")]
        public string GooglePlayID
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("fb_id")]
        public string FacebookID
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("cloud_user_data_file")]
        public ParseFile CloudUserDataFile
        {
            get { return GetProperty<ParseFile>(); }
            set { SetProperty<ParseFile>(value); }
        }

        [ParseFieldName("friends")]
        public string FriendListAsJson
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("last_backup_on")]
        public DateTime LastBackupOn
        {
            get { return GetProperty<DateTime>(); }
            set { SetProperty<DateTime>(value); }
        }

        [ParseFieldName("backup_device_id")]
        public string BackupDeviceID
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("backup_device_name")]
        public string BackupDeviceName
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        /// <summary>
        /// Stands in for null or empty strings in the cache file, since BinaryWriter.Write(string)
        /// rejects null; on load it is turned back into string.Empty.
        /// </summary>
        private const string DEFAULT_EMPTY_PLACEHOLDER_STRING = "<empty>";

        public RemoteUser() { }

        /// <summary>
        /// True only for a username of exactly "anonymous", as set by CreateAnonymousUser; the
        /// comparison is case-sensitive.
        /// </summary>
        public bool IsAnonymous()
        {
            return Username == "anonymous";
        }

        /// <summary>
        /// Because of the as cast, returns null when no user is logged in or the current user is
        /// not a RemoteUser.
        /// </summary>
        public static RemoteUser GetCurrentLoggedInUser()
        {
            return CurrentUser as RemoteUser;
        }

        /// <summary>
        /// Builds a local user object without saving or signing it up; the IDs and friend list
        /// start empty, the data file null and the backup time DateTime.MinValue.
        /// </summary>
        public static RemoteUser CreateAnonymousUser()
        {
            RemoteUser anonymous = new RemoteUser();
            anonymous.Username = "anonymous";
            anonymous.SetPassword("ANONYMOUS_USER_PASSWORD");
            anonymous.DisplayName = "Anonymous";
            anonymous.FacebookID = string.Empty;
            anonymous.AppleGameCenterID = string.Empty;
            anonymous.GooglePlayID = string.Empty;
            anonymous.FacebookID = string.Empty;
            anonymous.FriendListAsJson = string.Empty;
            anonymous.CloudUserDataFile = null;
            anonymous.LastBackupOn = DateTime.MinValue;
            return anonymous;
        }

        /// <summary>
        /// Passes the property name explicitly, because SetProperty's caller-name default would
        /// otherwise be SetPassword.
        /// </summary>
        public void SetPassword(string password)
        {
            SetProperty<string>(password, "Password");
        }

        /// <summary>
        /// Throws before any network call when the user is anonymous; any other user goes on to
        /// ParseUser's sign-up.
        /// </summary>
        public System.Threading.Tasks.Task SignUpAsync(CancellationToken cancellationToken)
        {
            Debug.LogWarning("Self-defined SignUpAsync");
            if (this.IsAnonymous())
            {
                throw new InvalidOperationException("Cannot signup with anonymous user");
            }

            return base.SignUpAsync(cancellationToken);
        }

        /// <summary>
        /// Overwrites cached_remote_user.dat with an Int32 header, six length-prefixed strings in a
        /// fixed order and the backup time as an Int64.
        /// </summary>
        public void SaveToLocalUserData()
        {
            int version = 74;
            string localFile = Path.Combine(FileManager.GetUserDataFolder(this), "cached_remote_user.dat");
            using (BinaryWriter stream = new BinaryWriter(File.Open(localFile, FileMode.Create)))
            {
                stream.Write(version);
                // Null or empty values are written as the placeholder: a null DisplayName becomes
                // "<empty>" on disk and string.Empty after loading.
                stream.Write(string.IsNullOrEmpty(this.Username) ? DEFAULT_EMPTY_PLACEHOLDER_STRING : this.Username);
                stream.Write(string.IsNullOrEmpty(this.DisplayName) ? DEFAULT_EMPTY_PLACEHOLDER_STRING : this.DisplayName);
                stream.Write(string.IsNullOrEmpty(this.FacebookID) ? DEFAULT_EMPTY_PLACEHOLDER_STRING : this.FacebookID);
                stream.Write(string.IsNullOrEmpty(this.AppleGameCenterID) ? DEFAULT_EMPTY_PLACEHOLDER_STRING : this.AppleGameCenterID);
                stream.Write(string.IsNullOrEmpty(this.GooglePlayID) ? DEFAULT_EMPTY_PLACEHOLDER_STRING : this.GooglePlayID);
                stream.Write(string.IsNullOrEmpty(this.FriendListAsJson) ? DEFAULT_EMPTY_PLACEHOLDER_STRING : this.FriendListAsJson);
                // ToBinary keeps the DateTimeKind along with the ticks, so FromBinary on load
                // restores both.
                long backupTimeInBinary = this.LastBackupOn.ToBinary();
                stream.Write(backupTimeInBinary);
            }
        }

        /// <summary>
        /// Reads the fields in the exact order SaveToLocalUserData wrote them; a file shorter than
        /// expected makes the reader throw EndOfStreamException.
        /// </summary>
        public void LoadFromLocalUserData()
        {
            int version = -1;
            string localFile = Path.Combine(FileManager.GetUserDataFolder(this), "cached_remote_user.dat");
            if (!File.Exists(localFile)) throw new FileNotFoundException("cached_remote_user.dat not found");
            using (BinaryReader stream = new BinaryReader(File.Open(localFile, FileMode.Open)))
            {
                version = stream.ReadInt32();
                string username = stream.ReadString();
                this.Username = (username == DEFAULT_EMPTY_PLACEHOLDER_STRING) ? string.Empty : username;
                string displayName = stream.ReadString();
                this.DisplayName = (displayName == DEFAULT_EMPTY_PLACEHOLDER_STRING) ? string.Empty : displayName;
                string facebookID = stream.ReadString();
                this.FacebookID = (facebookID == DEFAULT_EMPTY_PLACEHOLDER_STRING) ? string.Empty : facebookID;
                string appleGameCenterID = stream.ReadString();
                this.AppleGameCenterID = (appleGameCenterID == DEFAULT_EMPTY_PLACEHOLDER_STRING) ? string.Empty : appleGameCenterID;
                string googlePlayID = stream.ReadString();
                this.GooglePlayID = (googlePlayID == DEFAULT_EMPTY_PLACEHOLDER_STRING) ? string.Empty : googlePlayID;
                string friendListAsJson = stream.ReadString();
                this.FriendListAsJson = (friendListAsJson == DEFAULT_EMPTY_PLACEHOLDER_STRING) ? string.Empty : friendListAsJson;
                long backupTimeInBinary = stream.ReadInt64();
                this.LastBackupOn = DateTime.FromBinary(backupTimeInBinary);
            }
        }
    }
}
