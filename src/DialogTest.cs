/*
 * When GetNextMission is set, starts the bounty mission once and clears the flag; MissionManager
 * is updated every frame regardless.
 */
using BellaRo;
using UnityEngine;


public class DialogTest : MonoBehaviour
{
    public bool GetNextMission = false;

    private void Update()
    {
        if (GetNextMission)
        {
            var mission = QuestGeneratorTest.GetBountyMission();
            MissionManager.Current.__TEST_PLAY_MISSION__(mission);
            GetNextMission = false;
        }

        MissionManager.Current.Update(Time.deltaTime);
    }
}
