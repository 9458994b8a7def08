/*
 * Contract for reading an object from JSON text or a JSONObject and writing it back out.
 */
using XSystem.SimpleJSON;

namespace XSystem
{
    public interface IJsonSerializable
    {
        void ParseFromJsonString(string json);
        void ParseFromJSONObject(JSONObject jObj);
        JSONObject ToJSON();
    }
}
