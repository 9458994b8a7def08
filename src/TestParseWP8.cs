/*
 * On start, asynchronously saves one TestObject record with two string fields to Parse.
 */
using UnityEngine;

using Parse;

public class TestParseWP8 : MonoBehaviour {
	// Use this for initialization
	void Start () {
        ParseObject gameScore = new ParseObject("TestObject");
        gameScore["foo"] = "bar";
        gameScore["source"] = "wp8";
        gameScore.SaveAsync();
	}
}
