/*
 * Result types for web-service account calls, each filling its fields from a JSON response string.
 * Every ParseFromJsonString override first hands the string to BaseWSResult, then checks the
 * inherited success flag and only on success reads the "data" object. A parsed user goes into an
 * XUser that is reused if present, by turning the nested JSON node back into a string and passing
 * it to XUser's own parser. The Convert classes add nothing and inherit parsing from SignUpResult
 * or LoginResult.
 */
using System;
using UnityEngine;
using XSystem.SimpleJSON;

namespace XSystem
{
    public class SignUpResult : BaseWSResult
    {
        public XUser user;

        public SignUpResult() : base()
        {
        }

        public override void ParseFromJsonString(string json)
        {
            // Runs before the success check below, which reads the inherited success flag.
            base.ParseFromJsonString (json);

            // On failure the user is cleared so a reused result object keeps no user from an
            // earlier response.
            if (!this.success) {
                this.user = null;
                return;
            }

            JSONObject jsonObj = SimpleJSON.JSON.Parse (json).AsObject;
            JSONObject jsonUser = jsonObj ["data"].AsObject;

            // If data yields no object, user keeps whatever value it already had, possibly from an
            // earlier parse.
            if (jsonUser == null) {
                return;
            }

            // An existing XUser is re-filled rather than replaced, so other references to it see
            // the new values.
            if (this.user == null) {
                this.user = new XUser ();
            }
            this.user.ParseFromJsonString (jsonUser.ToString ());
        }
    }

    public class SignupGuestAccountResult : BaseWSResult
    {
        public string username;
        public string email;
        public string rawPassword;

        public SignupGuestAccountResult() : base()
        {
        }

        public override void ParseFromJsonString(string json)
        {
            base.ParseFromJsonString (json);

            // Unlike SignUpResult, failure leaves username, email and rawPassword at their
            // previous values.
            if (!this.success) {
                return;
            }

            JSONObject jsonObj = SimpleJSON.JSON.Parse (json).AsObject;
            JSONObject jsonData = jsonObj ["data"].AsObject;

            if (jsonData == null) {
                return;
            }

            this.username = jsonData ["username"].Value;
            this.email = jsonData ["email"].Value;
            this.rawPassword = jsonData ["rawPassword"].Value;
        }
    }

    /// <summary>
    /// Adds no behaviour; data is parsed straight into user as in SignUpResult.
    /// </summary>
    public class ConvertGuestAccountWithSignupResult : SignUpResult
    {
        public ConvertGuestAccountWithSignupResult() : base()
        {
        }
    }

    public class ConvertGuestAccountWithLoginResult : LoginResult
    {
        public ConvertGuestAccountWithLoginResult() : base()
        {
        }
    }

    public class ConvertGuestAccountWithFacebookLoginResult : LoginResult
    {
        public ConvertGuestAccountWithFacebookLoginResult() : base()
        {
        }
    }

    [System.Serializable]
    public class LoginResult : BaseWSResult
    {
        public string sessionToken;
        public XUser user;

        public LoginResult() : base()
        {
        }

        public override void ParseFromJsonString(string json)
        {
            base.ParseFromJsonString (json);

            // Failure resets the token to an empty string, not null, and clears the user.
            if (!this.success) {
                this.sessionToken = string.Empty;
                this.user = null;
                return;
            }

            JSONObject jsonObj = SimpleJSON.JSON.Parse (json).AsObject;
            JSONObject jsonData = jsonObj ["data"].AsObject;
            this.sessionToken = (string)jsonData ["sessionToken"];
            if (this.user == null) {
                this.user = new XUser ();
            }
            // Here the user comes from data.user, while SignUpResult reads the user from data
            // itself.
            this.user.ParseFromJsonString (jsonData ["user"].ToString ());
        }
    }

    [System.Serializable]
    public class LogoutResult : BaseWSResult
    {
        public LogoutResult() : base()
        {
        }
    }

    [System.Serializable]
    public class LinkWithFacebookResult : BaseWSResult
    {
        public LinkWithFacebookResult() : base()
        {
        }
    }

    [System.Serializable]
    public class SyncUserDataResult : BaseWSResult
    {
        public XUser user;

        public SyncUserDataResult() : base()
        {
        }

        public override void ParseFromJsonString(string json)
        {
            base.ParseFromJsonString (json);
            // Unlike the other results, data is looked up before the success check, and the user
            // again comes from data.user.
            JSONNode jsonNode = SimpleJSON.JSON.Parse (json);
            JSONObject jsonObj = jsonNode ["data"].AsObject;
            if (!this.success) {
                this.user = null;
                return;
            }
            if (this.user == null) {
                this.user = new XUser ();
            }
            this.user.ParseFromJsonString (jsonObj ["user"].ToString ());
        }
    }
}
