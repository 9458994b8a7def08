/*
 * Shows a crew member's remaining health as a scaled bar. The bar is hidden at full or zero health
 * and switches to the low-health material at 40 percent or less. Update recomputes the fraction
 * each frame and touches the transforms only when it changes.
 */
using BellaRo;
using UnityEngine;

public class GuageController : MonoBehaviour {
  public Transform Bar;
  public Transform Background;

  public GameObject HealthTube;

  public Color HightHPColor = new Color(0, 0.7f, 1);
  public Color LowHPColor = new Color(1, 0, 0);

  private Crew mCrew;

  private float mValue;

  void Start() {
    HealthTube.GetComponent<Renderer>().material = JALRATOMaterialBox.Current.CrewGuageHighHPMaterial;
    // -1 never equals a computed fraction, so the first Update with a crew always applies.
    mValue = -1;
  }

  public void Watch(Crew crew) {
    mCrew = crew;
  }

  void Update() {
    if (mCrew == null) {
      return;
    }

    float value = 0;
    // E.g. Health 10 and HealthDamages 7 give 0.3: the low material, with the bar scaled to 0.3.
    // With no Health the bar counts as full and stays hidden.
    if (mCrew.Health > 0) {
      value = Mathf.Clamp01((mCrew.Health - mCrew.HealthDamages) / (float)mCrew.Health);
    }
    else {
      value = 1;
    }
    if (mValue != value) {
      if (value >= 1 || value <= 0) {
        Background.localScale = Vector3.zero;
        Bar.localScale = Vector3.zero;
      }
      else {
        if (value > 0.4f) {
          HealthTube.GetComponent<Renderer>().material = JALRATOMaterialBox.Current.CrewGuageHighHPMaterial;
        }
        else {
          HealthTube.GetComponent<Renderer>().material = JALRATOMaterialBox.Current.CrewGuageLowHPMaterial;
        }
        Background.localScale = Vector3.one;
        Bar.localScale = new Vector3(value, 1, 1);
      }
      mValue = value;
    }
  }
}
