/*
 * Fills a crew summary widget from a CrewData: an optional name, base HP and four skills, each
 * shown as a level value plus a bar of progress toward the next level. Awake settles whether the
 * name label is used. UpdateAttributesFromCrewData then writes every field, falling back to
 * placeholder text and zero bars when data is null.
 */
using UnityEngine;

using BellaRo;

public class CrewDetailWidgetController : MonoBehaviour {
    public UILabel LblCrewName;
    public UILabel LblCrewHP;

    public AttributeDisplayEntryController AttributePilot;
    public AttributeDisplayEntryController AttributeMechanic;
    public AttributeDisplayEntryController AttributeGunner;
    public AttributeDisplayEntryController AttributeScientist;

    /// <summary>
    /// Name display flag; Awake clears it when LblCrewName is unset, and the data path writes the
    /// name only while it is set.
    /// </summary>
    public bool IsDisplayCrewName;

    void Awake() {
        if (IsDisplayCrewName) {
            if (LblCrewName != null) {
                LblCrewName.gameObject.SetActive(true);
            } else {
                IsDisplayCrewName = false;
            }
        }
    }

    public void UpdateAttributesFromCrewData(CrewData data) {
        if (data == null) {
            // Null data resets the widget: a dash for the name, empty HP, and each skill at value
            // 0 with an empty bar. The dash is written whenever the label exists, regardless of
            // IsDisplayCrewName.
            if (LblCrewName != null) {
                LblCrewName.text = "-";
            }

            if (LblCrewHP != null) {
                LblCrewHP.text = string.Empty;
            }

            AttributePilot.SetAttributeName("PILOT SKILL");
            AttributePilot.SetAttributeValue(0);
            AttributePilot.SetBarRatio(0);

            AttributeMechanic.SetAttributeName("MECHANIC SKILL");
            AttributeMechanic.SetAttributeValue(0);
            AttributeMechanic.SetBarRatio(0);

            AttributeGunner.SetAttributeName("WEAPON SKILL");
            AttributeGunner.SetAttributeValue(0);
            AttributeGunner.SetBarRatio(0);

            AttributeScientist.SetAttributeName("SCIENCE SKILL");
            AttributeScientist.SetAttributeValue(0);
            AttributeScientist.SetBarRatio(0);
        } else {
            if (IsDisplayCrewName) {
                var crewName = data.CrewName;

                // An empty or null name is replaced by a generic label chosen from the style's
                // character type. CommonF, CommonM, Siamese, Vip and any unlisted type give "Cat";
                // Leo gives "Lynx"; both Rebel types give "Rebel"; both Wolf types give "Wolf".
                if (string.IsNullOrEmpty(crewName))
                    switch (CrewData.GetCharacterTypeFromCrewStyle(data.Style)) {
                        case CharacterType.CommonF:
                        case CharacterType.CommonM:
                        default:
                            crewName = "Cat";
                            break;
                        case CharacterType.Leo:
                            crewName = "Lynx";
                            break;
                        case CharacterType.Panther:
                            crewName = "Panther";
                            break;
                        case CharacterType.Pirate:
                            crewName = "Pirate";
                            break;
                        case CharacterType.Rebel:
                        case CharacterType.RebelLeader:
                            crewName = "Rebel";
                            break;
                        case CharacterType.Siamese:
                            crewName = "Cat";
                            break;
                        case CharacterType.Vip:
                            crewName = "Cat";
                            break;
                        case CharacterType.Wolf:
                        case CharacterType.WolfCommander:
                            crewName = "Wolf";
                            break;
                    }


                LblCrewName.text = crewName;
            }

            if (LblCrewHP != null) {
                // Shows base health in brackets, so BaseHealth 120 gives "[HP 120]".
                LblCrewHP.text = string.Format("[HP {0}]", data.BaseHealth);
            }
            Debug.Log("Reload Skill value");
            // The bar ratio is the fraction of the current level's experience band already earned:
            // (experience - req(level)) / (req(level+1) - req(level)), with the numerator clamped
            // at 0. If req gave 0 for level 1 and 40 for level 2, 10 experience would give 10/40 =
            // 0.25. The same steps repeat for the other three skills below.
            var requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(data.PilotSkillLevel);
            var requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(data.PilotSkillLevel + 1);
            var totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
            var currentExp = Mathf.Max(0, data.PilotSkillExperience - requiredExpForCurrentLevel);

            AttributePilot.SetAttributeName("PILOT SKILL");
            AttributePilot.SetAttributeValue(data.PilotSkillLevel);

            // At level 10 or above, the bar is full and the band calculation is not used.
            if (data.PilotSkillLevel >= 10f)
                AttributePilot.SetBarRatio(1);
            else
                AttributePilot.SetBarRatio((float)currentExp / (float)totalRequiredExpForNextLevel);

            requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(data.EngineeringSkillLevel);
            requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(data.EngineeringSkillLevel + 1);
            totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
            currentExp = Mathf.Max(0, data.EngineeringSkillExperience - requiredExpForCurrentLevel);

            AttributeMechanic.SetAttributeName("MECHANIC SKILL");
            AttributeMechanic.SetAttributeValue(data.EngineeringSkillLevel);

            // Engineering experience fills the bar labelled MECHANIC SKILL.
            if (data.EngineeringSkillLevel >= 10f)
                AttributeMechanic.SetBarRatio(1);
            else
                AttributeMechanic.SetBarRatio((float)currentExp / (float)totalRequiredExpForNextLevel);

            requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(data.WeaponSkillLevel);
            requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(data.WeaponSkillLevel + 1);
            totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
            currentExp = Mathf.Max(0, data.WeaponSkillExperience - requiredExpForCurrentLevel);

            AttributeGunner.SetAttributeName("WEAPON SKILL");
            AttributeGunner.SetAttributeValue(data.WeaponSkillLevel);

            // Weapon experience fills the bar labelled WEAPON SKILL, with the same full-bar rule
            // at level 10.
            if (data.WeaponSkillLevel >= 10f)
                AttributeGunner.SetBarRatio(1);
            else
                AttributeGunner.SetBarRatio((float)currentExp / (float)totalRequiredExpForNextLevel);

            requiredExpForCurrentLevel = CrewData.CalculateRequiredExperienceForLevel(data.ScienceSkillLevel);
            requiredExpForNextLevel = CrewData.CalculateRequiredExperienceForLevel(data.ScienceSkillLevel + 1);
            totalRequiredExpForNextLevel = requiredExpForNextLevel - requiredExpForCurrentLevel;
            currentExp = Mathf.Max(0, data.ScienceSkillExperience - requiredExpForCurrentLevel);

            AttributeScientist.SetAttributeName("SCIENCE SKILL");
            AttributeScientist.SetAttributeValue(data.ScienceSkillLevel);

            if (data.ScienceSkillLevel >= 10f)
                AttributeScientist.SetBarRatio(1);
            else
                AttributeScientist.SetBarRatio((float)currentExp / (float)totalRequiredExpForNextLevel);
        }
    }
}
