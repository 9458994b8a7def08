using XSystem.SimpleJSON;

namespace XSystem
{
	/// <summary>
	/// The web service's user record, with the Facebook identity linked to it, if any.
	/// </summary>
	public class XUser : IJsonSerializable
	{
		public string id;
		public string username;
		public string email;
		public XFacebookIdentity facebookIdentity;

		public void ParseFromJsonString(string json)
		{
			ParseFromJSONObject(JSON.Parse(json).AsObject);
		}

		public void ParseFromJSONObject(JSONObject jObj)
		{
			this.id = jObj["id"].Value;
			this.username = jObj["username"].Value;
			this.email = jObj["email"].Value;
			JSONObject jFacebook = jObj["facebookIdentity"].AsObject;
			this.facebookIdentity = null;
			if (jFacebook != null)
			{
				this.facebookIdentity = new XFacebookIdentity();
				this.facebookIdentity.ParseFromJSONObject(jFacebook);
			}
		}

		/// <summary>
		/// Writes the keys that ParseFromJSONObject reads.
		/// </summary>
		public JSONObject ToJSON()
		{
			JSONObject jObj = new JSONObject();
			jObj["id"] = this.id;
			jObj["username"] = this.username;
			jObj["email"] = this.email;
			if (this.facebookIdentity != null)
			{
				jObj["facebookIdentity"] = this.facebookIdentity.ToJSON();
			}
			return jObj;
		}
	}
}
