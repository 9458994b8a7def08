/*
 * Loads every crew in CrewData.dat from the game data folder and spawns each one in a row along x.
 * The user steps the camera through the crews with the arrow keys or the Left/Right buttons, and
 * each step shows the crew's position and a property list. The animation buttons play the chosen
 * clip on every crew at once. Awake wires the buttons and zeroes the focus index. mCrews stays
 * null until Start resumes a frame later, and the focus and animation handlers all read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using UnityEngine.UI;
using BellaRo;

namespace BellaRo.Test {
    /// <summary>
    /// Class to test Crew database by displaying all crew
    /// available in CrewDatabaseSceneTester scene.
    /// </summary>
    public class CrewDatabaseSceneTester : MonoBehaviour {
    #region Runtime-instance member variables
    /// <summary>
    /// Filled in GetAllDatabaseKeys order; a crew's index here also fixes its x position in the
    /// row.
    /// </summary>
    List<Crew>  mCrews;
    /// <summary>
    /// Index into mCrews, kept within 0..Count-1 by FocusLeft and FocusRight.
    /// </summary>
    int         mFocusIndex;
    #endregion
    #region MonoBehaviour methods of interest
    /// <summary>
    /// The five animation buttons share one handler and Left/Right share another; each handler
    /// works out which button was clicked from the EventSystem's currently selected object.
    /// </summary>
    void Awake() {
      // Add button listener
      BttnAnimIdle.onClick.AddListener(OnAnyAnimButtonClicked);
      BttnAnimWalk.onClick.AddListener(OnAnyAnimButtonClicked);
      BttnAnimMan.onClick.AddListener(OnAnyAnimButtonClicked);
      BttnAnimClimb.onClick.AddListener(OnAnyAnimButtonClicked);
      BttnAnimDead.onClick.AddListener(OnAnyAnimButtonClicked);
      BttnLeft.onClick.AddListener(OnLeftRightButtonClicked);
      BttnRight.onClick.AddListener(OnLeftRightButtonClicked);
      mFocusIndex = 0;   // Init focus index to first crew.
    }

    IEnumerator Start() {
      // Wait for 1 frame to ensure all MonoBehaviours have been initialized.
      yield return null;

      // The only setup we need for this test is we need to load the crew
      // database and instantiate each of the crew into the scene, and setting
      // their position in a row.
      CrewDataDB db   = new CrewDataDB();
      string  directory       = FileManager.GetGameDataFolder();
      string  fileName        = System.IO.Path.Combine(directory, "CrewData.dat");
      db.LoadFromFile(fileName, false);

      mCrews  = new List<Crew>();
      Vector3 pos = new Vector3();
      List<string> keys = db.GetAllDatabaseKeys();
      foreach (var key in keys) {
        // Look up crew data of this key, and instantiate it and set the correct position.
        CrewData  cd          = db.QueryByDatabaseKey(key);
        Crew    instance      = global::Game.Current.CreateCrewFromCrewData(cd);
        instance.transform.position = pos;
        mCrews.Add(instance);

        // Crew n is placed at x = 2.5 * n; for example, the crew at index 2 stands at x = 5.
        pos.x += 2.5f;  // Shift to right 2.5 units.
      }

      // Finally we focusing camera to crew at index 0.
      StartCoroutine(FocusAtCrew(mCrews[0]));
    }

    void Update() {
      if (Input.GetKeyDown(KeyCode.LeftArrow)) {
        FocusLeft();
      }
      else if (Input.GetKeyDown(KeyCode.RightArrow)) {
        FocusRight();
      }
    }
    #endregion
    #region Public member variables, most are being references
    public Camera CurrentCamera = null;
    public Button BttnAnimIdle = null;
    public Button BttnAnimWalk = null;
    public Button BttnAnimMan = null;
    public Button BttnAnimClimb = null;
    public Button BttnAnimDead = null;
    public Button BttnRight = null;
    public Button BttnLeft = null;
    public Text PageText = null;
    public Text CrewInfoText = null;
    #endregion
    #region Events handling
    void OnAnyAnimButtonClicked() {
      int   animId  = -1;
      // A click makes its button the selected object. If none of the five buttons matches, animId
      // stays -1 and no clip plays.
      if (BttnAnimIdle.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) {
        animId = (int)AnimationType.Idle;
      }
      else if (BttnAnimWalk.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) {
        animId = (int)AnimationType.Move;
      }
      else if (BttnAnimMan.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) {
        animId = (int)AnimationType.Work;
      }
      else if (BttnAnimClimb.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) {
        animId = (int)AnimationType.LadderClimb;
      }
      else if (BttnAnimDead.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) {
        animId = (int)AnimationType.Down;
      }
      if (animId >= 0) {
        foreach (var crew in mCrews) {
          crew.clip.Play((int)animId);
        }
      }
    }

    void OnLeftRightButtonClicked() {
      if (BttnLeft.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) {
        FocusLeft();
      }
      else if (BttnRight.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) {
        FocusRight();
      }
    }


    void FocusLeft() {
      mFocusIndex--;
      // Clamping keeps the index at the ends of the list. At index 0, Left gives -1, which clamps
      // back to 0, so the same crew is refocused; with 5 crews, Right at index 4 stays at 4.
      mFocusIndex = Mathf.FloorToInt(Mathf.Clamp(mFocusIndex, 0, mCrews.Count - 1));
      StartCoroutine(FocusAtCrew(mCrews[mFocusIndex]));
    }

    void FocusRight() {
      mFocusIndex++;
      mFocusIndex = Mathf.FloorToInt(Mathf.Clamp(mFocusIndex, 0, mCrews.Count - 1));
      StartCoroutine(FocusAtCrew(mCrews[mFocusIndex]));
    }

    /// <summary>
    /// Waits one frame, then moves the camera relative to the crew while keeping the camera's own
    /// z. For a crew at (5, 0, 0) and a camera at z -10, the camera goes to (5.25, 0.47, -10).
    /// </summary>
    IEnumerator FocusAtCrew(Crew crew) {
      yield return null;


      Vector3 pos = crew.transform.position;
      pos.z = CurrentCamera.transform.position.z;
      pos.y += 0.47f;
      pos.x += 0.25f;
      CurrentCamera.transform.position = pos;

      StringBuilder   sb = new StringBuilder();
      sb.AppendLine(CrewPropertyText("DatabaseKey", crew.Data.DatabaseKey));
      sb.AppendLine(CrewPropertyText("Crew name", crew.CrewName));
      sb.AppendLine(CrewPropertyText("Character type", crew.characterType));
      sb.AppendLine(CrewPropertyText("ColorPalette", crew.colorPalette));
      sb.AppendLine(CrewPropertyText("BaseHealth", crew.BaseHealth));
      sb.AppendLine(CrewPropertyText("MoveSpeed", crew.MoveSpeed));
      sb.AppendLine(CrewPropertyText("BaseRepairRate", crew.BaseRepairRate));
      sb.AppendLine(CrewPropertyText("BaseExtinguishRate", crew.BaseExtinguishRate));
      sb.AppendLine(CrewPropertyText("FireResistant", crew.FireResistance));
      sb.AppendLine(CrewPropertyText("GasResistant", crew.GasResistance));
      sb.AppendLine(CrewPropertyText("BonusHealRate", crew.Data.BonusHealRate));
      sb.AppendLine(CrewPropertyText("ExtraWeaponSkillBonus", crew.ExtraWeaponSkillBonus));
      sb.AppendLine(CrewPropertyText("ExtraScienceSkillBonus", crew.ExtraScienceSkillBonus));
      sb.AppendLine(CrewPropertyText("SurviveRate", crew.SurviveRate));
      sb.AppendLine();
      sb.AppendLine(CrewPropertyText("LongBrief", crew.LongBriefText));
      sb.AppendLine();
      sb.AppendLine(CrewPropertyText("ShortBrief", crew.ShortBriefText));
      sb.AppendLine();
      sb.AppendLine(CrewPropertyText("PilotSkillLevel", crew.PilotSkillLevel));
      sb.AppendLine(CrewPropertyText("WeaponSkillLevel", crew.WeaponSkillLevel));
      sb.AppendLine(CrewPropertyText("EngineeringSkillLevel", crew.EngineeringSkillLevel));
      sb.AppendLine(CrewPropertyText("ScienceSkillLevel", crew.ScienceSkillLevel));

      // The page label is 1-based, via IndexOf: the third of five crews shows "<b>3</b>/5", with
      // the number in rich-text bold.
      PageText.text = string.Format("<b>{0}</b>/{1}", 
        (mCrews.IndexOf(crew) + 1), mCrews.Count);
      CrewInfoText.text = sb.ToString();
    }


    /// <summary>
    /// string.Format renders value with its ToString, and a null value appears as empty text after
    /// the colon.
    /// </summary>
    string CrewPropertyText(string name, object value) {
      return string.Format("<b>{0}</b>: {1}", name, value);
    }
    #endregion
  }
}
