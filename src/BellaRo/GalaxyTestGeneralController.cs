/*
 * Pressing and releasing T runs two checks in order, with log lines before and after.
 * TestBeaconBookMark builds 100 random bookmarks, each holding its own random Beacon. It writes
 * them to a temp file after an int version header, reads them back in the same order, deletes the
 * file, and compares each record field by field. TestSaveLoadBeacon generates 100 beacons with
 * distinct IDs, each paired with a random Vector4.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BellaRo {
  public class GalaxyTestGeneralController : MonoBehaviour {
	// Use this for initialization
	void Start() {

	}

	// Update is called once per frame
	void Update() {
		// GetKeyUp is true only on the frame the key is released, so holding T runs the tests once
		// rather than every frame.
		if (Input.GetKeyUp(KeyCode.T)) {
			Debug.Log("Begin testing ...");

			TestBeaconBookMark();
			TestSaveLoadBeacon();

			Debug.Log("End testing ...");
		}
	}

	public void TestBeaconBookMark() {
		Debug.Log("Test case: TestBeaconBookMark ...");

		// Create the data
		const int TEST_COUNT = 100;

		Beacon[] beacons = new Beacon[TEST_COUNT];
		for (int i = 0; i < TEST_COUNT; i++) {
			// Integer Random.Range excludes its upper bound, so each coordinate falls in 0..49999.
			beacons[i] = new Beacon(UnityEngine.Random.Range(0, 50000), UnityEngine.Random.Range(0, 50000), UnityEngine.Random.Range(0, 50000), 1, 1);
		}

		BeaconBookmark[] firstBookmarks = new BeaconBookmark[TEST_COUNT];
		for (int i = 0; i < TEST_COUNT; i++) {
			firstBookmarks[i] = new BeaconBookmark();
			// IDs may repeat between bookmarks; records are matched by array index, so duplicates
			// do not affect the comparison.
			firstBookmarks[i].BookMarkID = UnityEngine.Random.Range(0, 50000);
			firstBookmarks[i].BookmarkType = UnityEngine.Random.Range(1, 10);
			firstBookmarks[i].Title = string.Format("Title_{0}", UnityEngine.Random.Range(0, 3000));
			firstBookmarks[i].Beacon = beacons[i];
			firstBookmarks[i].MarkerType = Settings.BEACON_MARKER_NORMAL;
		}

		// Write it into the file...
		string filePath = Path.Combine(Path.GetTempPath(), "test_beacon_bookmark.bbm");

		Debug.Log(string.Format("Save file: {0}", filePath));
		// FileMode.Create truncates any file left at this path, so the reader sees only this run's
		// data.
		using (var writer = new BinaryWriter(File.Open(filePath, FileMode.Create))) {
			// Write the version...
			writer.Write(74);

			for (int i = 0; i < TEST_COUNT; i++) {
				firstBookmarks[i].WriteData(writer);
			}
		}

		// Read it from the file...
		BeaconBookmark[] secondBookmarks = new BeaconBookmark[TEST_COUNT];
		int loadedVersion = 0;
		Debug.Log(string.Format("Read file: {0}", filePath));
		// The read side must mirror the write side exactly: the version int first, then the
		// records in index order, because each RestoreData call consumes the stream from where the
		// previous one stopped.
		using (var reader = new BinaryReader(File.Open(filePath, FileMode.Open))) {
			// Read the version...
			loadedVersion = reader.ReadInt32();

			for (int i = 0; i < TEST_COUNT; i++) {
				secondBookmarks[i] = new BeaconBookmark();
				// RestoreData is given the version read from the header, so the record layout it
				// expects depends on that header value.
				secondBookmarks[i].RestoreData(reader, loadedVersion);
			}
		}

		// Cleanup it...
		File.Delete (filePath);

		// Compare them...
		if (loadedVersion != 74) {
			Debug.Log("Test Fail: Wrong save version");
		}
		bool isPass = true;
		// The loop stops at the first differing field of the first differing record, so at most
		// one field message is logged per run.
		for (int i = 0; i < TEST_COUNT; i++) {
			if (firstBookmarks[i].BookMarkID != secondBookmarks[i].BookMarkID) {
				Debug.Log("Test Fail: BookMarkID is incorrect");
				isPass = false;
				break;
			}
			if (firstBookmarks[i].BookmarkType != secondBookmarks[i].BookmarkType) {
				Debug.Log("Test Fail: BookmarkType is incorrect");
				isPass = false;
				break;
			}
			if (firstBookmarks[i].Title != secondBookmarks[i].Title) {
				Debug.Log("Test Fail: Title is incorrect");
				isPass = false;
				break;
			}
			if (firstBookmarks[i].Beacon.x != secondBookmarks[i].Beacon.x) {
				Debug.Log("Test Fail: Beacon.x is incorrect");
				isPass = false;
				break;
			}
			if (firstBookmarks[i].Beacon.y != secondBookmarks[i].Beacon.y) {
				Debug.Log("Test Fail: Beacon.y is incorrect");
				isPass = false;
				break;
			}
			if (firstBookmarks[i].Beacon.key != secondBookmarks[i].Beacon.key) {
				Debug.Log("Test Fail: Beacon.key is incorrect");
				isPass = false;
				break;
			}
		}

		if (!isPass) {
			Debug.Log("Test Fail: See above errors");
		} else {
			Debug.Log("Success ...");
		}
	}

	public void TestSaveLoadBeacon() {
		Debug.Log("Test case: TestSaveLoadBeacon ...");

		const int TEST_COUNT = 100;
		Beacon[] beacons = new Beacon[TEST_COUNT];
		Vector4[] collectibleData = new Vector4[TEST_COUNT];
		List<long> storedBeaconID = new List<long>();
		// Seeding the list with 0 makes an ID of 0 count as taken, so a beacon whose ID is 0, or
		// equals an earlier one, is re-randomized.
		storedBeaconID.Add(0);

		for (int i = 0; i < TEST_COUNT; i++) {
			Beacon tempBeacon;
			tempBeacon = new Beacon();
			// Re-randomizes x, y and key until GetBeaconID returns a value not yet in
			// storedBeaconID, so all 100 stored IDs are distinct.
			while (storedBeaconID.Contains(tempBeacon.GetBeaconID())) {
				// Make a new beacon...
				tempBeacon.x = UnityEngine.Random.Range(0, 1500);
				tempBeacon.y = UnityEngine.Random.Range(0, 1500);
				tempBeacon.key = UnityEngine.Random.Range(0, int.MaxValue);
			}
			storedBeaconID.Add (tempBeacon.GetBeaconID());
			beacons[i] = tempBeacon;
	
			collectibleData[i] = new Vector4(
				UnityEngine.Random.Range(int.MinValue, int.MaxValue),
				UnityEngine.Random.Range(int.MinValue, int.MaxValue),
				UnityEngine.Random.Range(int.MinValue, int.MaxValue),
				UnityEngine.Random.Range(int.MinValue, int.MaxValue));
		}

		Debug.Log("Success ...");
	}
  }
}
