/*
 * Reads a session-validation reply. A failed call yields invalid with an empty reason; otherwise
 * both fields come from the data object.
 */
using XSystem.SimpleJSON;

namespace XSystem
{
    public class ValidateSessionResult : BaseWSResult
    {
        public bool valid;
        public string reason;

        public ValidateSessionResult()
        {
        }

        public override void ParseFromJSONObject(JSONObject jObj)
        {
            base.ParseFromJSONObject(jObj);

            // On failure the data object is not read, so the fields never keep earlier values.
            if (!this.success)
            {
                this.valid = false;
                this.reason = string.Empty;
                return;
            }

            var data = jObj["data"].AsObject;
            this.valid = data["valid"].AsBool;
            this.reason = data["reason"].Value;
        }
    }
}
