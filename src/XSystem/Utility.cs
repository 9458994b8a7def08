using System;
using XSystem.SimpleJSON;
using UnityEngine;

using Object = UnityEngine.Object;

namespace XSystem {
    /// <summary>
    /// This class standardizes all API errors. Use this object to inspect a result if there was an error
    /// </summary>
    public class WSAPIError : IJsonSerializable {
        public int id;
        public int httpStatus;
        public string message;
        public string internalErrorMessage;
        public static WSAPIError LocalAPIError(string message) {
            return new WSAPIError {
                id = 10001,
                httpStatus = 0, // local http status should be set to 'zero'
                message = message,
                internalErrorMessage = string.Empty
            };
        }
        /// <summary>
        /// Example: message "Not found" with an empty internal message gives "Not found: ".
        /// </summary>
        public string FullErrorMessage() {
            return string.Format("{0}: {1}", message, internalErrorMessage);
        }
        public void ParseFromJsonString(string json) {
            JSONObject jObj = JSON.Parse(json).AsObject;
            ParseFromJSONObject(jObj);
        }
        public void ParseFromJSONObject(JSONObject jObj) {
            id = jObj["id"].AsInt;
            httpStatus = jObj["httpStatus"].AsInt;
            message = jObj["message"].Value;
            internalErrorMessage = jObj["internalErrorMessage"].Value;
        }
        public JSONObject ToJSON() {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// This class describes a website result returned as an IWSResult.
    /// When a result is requested by the client, it will always return either Success() as true/false
    /// and an instance of this object if it wasn't successful.
    /// </summary>
    public class BaseWSResult : IWSResult, IJsonSerializable {
        // result
        public bool success;
        public WSAPIError error;
        public string rawResult;
        
        public bool Success()       { return success; }
        public WSAPIError Error()   { return error; }
        public string RawResult()   { return rawResult; }

        /// <summary>
        /// error is set only on failure; on success it keeps whatever it held before, so check
        /// Success() first.
        /// </summary>
        public virtual void ParseFromJSONObject(JSONObject jObj) {
            success = jObj["success"].AsBool;
            if (!success) {
                error = new WSAPIError();
                error.ParseFromJSONObject(jObj["error"].AsObject);
            }
            // Stores the parsed object re-serialized, so its formatting can differ from the
            // received text.
            rawResult = jObj.ToString();

        }
        public virtual void ParseFromJsonString(string json) {
            // Null or empty input throws rather than yielding a failed result.
            if (string.IsNullOrEmpty(json)) {
                throw new System.ArgumentException("json cannot be empty");
            }
            
            JSONObject jObj = null;
            string error = string.Empty;
            try {
                JSONNode jNode = JSON.Parse(json);
                if (jNode != null) {
                    // A top-level array gives a null object here, which falls to the failure
                    // branch with no reason text.
                    jObj = jNode.AsObject;
                }
                else {
                    error = "json is not in Json object format";
                }
            } catch (Exception ex) {
                // Parser exceptions become a failed result instead of reaching the caller.
                error = string.Format("failed to parse response as JSON: {0} with execption: {1}", json, ex.Message);
            }

            if (jObj != null) {
                ParseFromJSONObject(jObj);
            }
            else {
                // Every parse failure yields success false, id 0, and the raw text in both
                // internalErrorMessage and rawResult.
                Debug.LogErrorFormat("[BaseWSResult::ParseFromJsonString] failed to parse json due to error: {0}", error);
                success = false;
                this.error = new WSAPIError {
                    id = 0,
                    httpStatus = 0,
                    message = "failed to parse response as JSON format",
                    internalErrorMessage = json
                };
                rawResult = json;
            }
        }
        public virtual JSONObject ToJSON() {
            throw new NotImplementedException();
        }
    }

    public static class Utility {
        /// <summary>
        /// A failed result for a request that did not get through. The HTTP status comes from the
        /// response's status line ("HTTP/1.1 404 Not Found"), or is 0 when there was no response.
        /// </summary>
        public static IWSResult SimpleWWWError(WWW www) {
            int httpStatus = 0;
            string statusLine;
            if (www.responseHeaders.TryGetValue("STATUS", out statusLine) && statusLine.Split(' ').Length > 1) {
                int.TryParse(statusLine.Split(' ')[1], out httpStatus);
            }
            return new BaseWSResult {
                success = false,
                error = new WSAPIError {
                    httpStatus = httpStatus,
                    message = www.error,
                    internalErrorMessage = www.text
                },
                rawResult = www.text
            };
        }
    }
}
