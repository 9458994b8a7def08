/*
 * Loads one mission from a resource path in Awake to exercise the mission reader; the result is
 * discarded, and Start and Update are empty.
 */
using UnityEngine;

using BellaRo;

public class TestMissionReader : MonoBehaviour {
	// Use this for initialization

	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    void Awake()
    {
        Mission mission = Mission.CreateFromResource("Mission/Quest/BountyRebelShipA");
    }

}
