/*
 * Holds an external account identity made of four strings. It converts the identity to and from a
 * JSON object using matching keys. ParseFromJsonString parses text, then delegates to the object
 * parser.
 */
using XSystem.SimpleJSON;

namespace XSystem
{
	public class XFacebookIdentity : IJsonSerializable
	{
		public string fbID;
		public string name;
		public string email;
		public string accessToken;

		public void ParseFromJsonString (string json)
		{
			JSONObject jObj = JSON.Parse(json).AsObject;
			this.ParseFromJSONObject(jObj);
		}

		#region IJsonSerializable implementation

		public void ParseFromJSONObject (JSONObject jObj)
		{
			this.fbID = (string)jObj["fbID"];
			this.name = (string)jObj["name"];
			this.email = (string)jObj["email"];
			this.accessToken = (string)jObj["accessToken"];
		}

		public JSONObject ToJSON ()
		{
			JSONObject jObj = new JSONObject();
			// The keys match the parser's, so ToJSON followed by ParseFromJSONObject restores the
			// same four fields.
			jObj["fbID"] = this.fbID;
			jObj["name"] = this.name;
			jObj["email"] = this.email;
			jObj["accessToken"] = this.accessToken;
			return jObj;
		}

		#endregion
	}
}
