/*
 * On enable, shows only the background whose index matches the player's sector; an index outside
 * the array hides them all.
 */
using UnityEngine;

public class GalaxyBackgroundController : MonoBehaviour {

  public GameObject[] GalaxyBackgroundBySector;
  public int ActiveIndex;

	void OnEnable () {
    ActiveIndex = Game.Current.CurrentPlayerProfile.Sector;

    ReloadBackground();
	}

  private void ReloadBackground() {
    for (int i = 0; i < GalaxyBackgroundBySector.Length; i++) {
      GalaxyBackgroundBySector[i].SetActive(i == ActiveIndex);
    }
  }
}
