/*
 * Holds one crew member's persistent stats and position, and converts them to and from a versioned
 * binary layout. RestoreData reads fields in exactly the order WriteData writes them. It skips
 * fields that an older version lacks and discards bytes that older versions carry but the current
 * layout drops, so the two methods must change together. The Style byte packs a character type
 * (style % 21) and a colour palette (style / 21). The static helpers decode it into a
 * CharacterType, a race, a palette index or a sprite prefab, and other helpers map skill
 * experience to levels and build randomised crew.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace BellaRo
{
public class CrewData
{
    #region Consts
    
    /// <summary>
    /// Written in place of an empty DatabaseKey, and assigned by RestoreData when the stream is
    /// older than version 44, so a restored crew never carries a null key.
    /// </summary>
    public const string EMPTY_DATABASE_KEY = "-";
    /// <summary>
    /// Style of crew data made up for an unknown crew name: type 0, palette 0.
    /// </summary>
    public const byte STYLE_CRAP = 0;
    #endregion
    #region Inspector Variables
    
    public float PosX;
    
    public float PosY;
    
    /// <summary>
    /// Kept as a float in memory but persisted as one byte: RestoreData reads a byte and WriteData
    /// floors before casting, so 12.7 damage is saved and reloaded as 12.
    /// </summary>
    public float HealthDamages;
    
    /// <summary>
    /// Packs the type and palette as palette * 21 + type. For example, 44 decodes to type 2 (Leo)
    /// and palette 2 through GetCharacterTypeFromCrewStyle and GetColorPaletteFromCrewStyle.
    /// </summary>
    public byte Style;
    
    public float ExperienceBonus; //0.00 ~ 1.00
    public float GasResistance; //0.00 ~ 1.00
    public float SonicResistance; //0.00 ~ 1.00
    public float FireResistance; //0.00 ~ 1.00
    public float BonusHealRate;
    public int PilotSkillExperience;
    public int EngineeringSkillExperience;
    public int WeaponSkillExperience;
    public int ScienceSkillExperience;
    public byte PilotSkillLevel;
    public byte EngineeringSkillLevel;
    public byte WeaponSkillLevel;
    public byte ScienceSkillLevel;
    public float RepairRateBonus; // 0.00 ~ 1.00
    public float BridgeMannedEvasionBonus; // 0.00 ~ 1.00
    public float EngineMannedEvasionBonus; // 0.00 ~ 1.00
    public float WeaponMannedAccuracyBonus; // 0.00 ~ 1.00
    public float WeaponMannedRechargeBonus; // 0.00 ~ 1.00
    public float ShieldMannedRechargeBonus; // 0.00 ~ 1.00
    public float CloakMannedRechargeBonus; // 0.00 ~ 1.00
    public float CloakMannedEvasionBonus;
    public float ExtraScienceSkillBonus;
    public float ExtraWeaponSkillBonus;
    public byte TutorialReferID;
    public string CrewName;
    public string ShortBriefText;
    public string LongBriefText;
    public int RedemptionPrice;
    public string DatabaseKey;
    public float SurviveRate;
    public float MoveSpeed;
    public float MarkPosX;
    public float MarkPosY;
    
    #endregion
    #region Properties
    
    public byte BaseHealth = 100; // 「体力」が最大の時の値
    public byte Health = 100; // 怪我をした時に「体力」に現れる値
    /// <summary>
    /// These initial values survive RestoreData for streams too old to hold the field (Health
    /// before 6, BaseHealth before 16, BaseRepairRate before 17, BaseExtinguishRate before 35),
    /// because fields outside a version's range are left untouched.
    /// </summary>
    public float BaseRepairRate = 0.25f;
    public float BaseExtinguishRate = 0.25f;
    #endregion
    #region Functions
    /// <summary>
    /// Reads one crew record; version is the format version the stream was written with. Each block
    /// is guarded by the lowest version that contains it, and the read order must match WriteData
    /// exactly, or every later field is misaligned. A stream of version 69 or above holds every
    /// field WriteData writes.
    /// </summary>
    public void RestoreData (BinaryReader reader, int version)
    {
        PosX = reader.ReadSingle ();
        PosY = reader.ReadSingle ();
        // Streams of versions 2 to 9 carry one extra byte at this point. It is read and thrown
        // away so that later reads stay aligned.
        if (2 <= version && version < 10) {
            reader.ReadByte ();
        }
        if (6 <= version) {
            Health = reader.ReadByte ();
            HealthDamages = reader.ReadByte ();
        }
        if (8 <= version) {
            Style = reader.ReadByte ();
        }
        if (16 <= version) {
            BaseHealth = reader.ReadByte ();
        }
        if (17 <= version) {
            BaseRepairRate = reader.ReadSingle ();
            ExperienceBonus = reader.ReadSingle ();
            GasResistance = reader.ReadSingle ();
            SonicResistance = reader.ReadSingle ();
            FireResistance = reader.ReadSingle ();
            PilotSkillExperience = reader.ReadInt32 ();
            EngineeringSkillExperience = reader.ReadInt32 ();
            WeaponSkillExperience = reader.ReadInt32 ();
            ScienceSkillExperience = reader.ReadInt32 ();
            PilotSkillLevel = reader.ReadByte ();
            EngineeringSkillLevel = reader.ReadByte ();
            WeaponSkillLevel = reader.ReadByte ();
            ScienceSkillLevel = reader.ReadByte ();
            RepairRateBonus = reader.ReadSingle ();
            BridgeMannedEvasionBonus = reader.ReadSingle ();
            EngineMannedEvasionBonus = reader.ReadSingle ();
            WeaponMannedAccuracyBonus = reader.ReadSingle ();
            WeaponMannedRechargeBonus = reader.ReadSingle ();
            ShieldMannedRechargeBonus = reader.ReadSingle ();
            CloakMannedRechargeBonus = reader.ReadSingle ();
            CloakMannedEvasionBonus = reader.ReadSingle ();
            // Streams below version 35 carry one extra float between CloakMannedEvasionBonus and
            // ExtraScienceSkillBonus, which is skipped here.
            if (version < 35) {
                reader.ReadSingle ();
            }
            ExtraScienceSkillBonus = reader.ReadSingle ();
        }
        if (20 <= version) {
            TutorialReferID = reader.ReadByte ();
        }
        if (30 <= version) {
            ExtraWeaponSkillBonus = reader.ReadSingle ();
        }
        if (33 <= version) {
            CrewName = reader.ReadString ();
        }
        if (35 <= version) {
            BaseExtinguishRate = reader.ReadSingle ();
        }
        if (36 <= version) {
            ShortBriefText = reader.ReadString ();
            LongBriefText = reader.ReadString ();
        }
        // Assigned before the version check so that older streams yield the placeholder rather
        // than keeping whatever key this instance held before.
        DatabaseKey = EMPTY_DATABASE_KEY;
        if (44 <= version) {
            DatabaseKey = reader.ReadString ();
        }
        if (46 <= version) {
            SurviveRate = reader.ReadSingle ();
        }
        if(56 <= version){
            RedemptionPrice = reader.ReadInt32();
        }
        if (57 <= version) {
            BonusHealRate = reader.ReadSingle ();
        }
        if (64 <= version) {
            MoveSpeed = reader.ReadSingle ();
        }
        if (69 <= version) {
            MarkPosX = reader.ReadSingle ();
            MarkPosY = reader.ReadSingle ();
        }
    }

    /// <summary>
    /// Writes the newest layout with no version number, so RestoreData must be given the version
    /// from elsewhere. Field order mirrors RestoreData's version blocks; for example,
    /// TutorialReferID (v20) comes before ExtraWeaponSkillBonus (v30), and CrewName (v33) before
    /// BaseExtinguishRate (v35).
    /// </summary>
    public void WriteData (BinaryWriter writer)
    {
        writer.Write (PosX);
        writer.Write (PosY);
        writer.Write (Health);
        // Truncated to a whole byte to match the ReadByte in RestoreData, so only values from 0 to
        // 255 come back unchanged.
        writer.Write ((byte)Mathf.FloorToInt (HealthDamages));
        writer.Write (Style);
        writer.Write (BaseHealth);
        writer.Write (BaseRepairRate);
        writer.Write (ExperienceBonus);
        writer.Write (GasResistance);
        writer.Write (SonicResistance);
        writer.Write (FireResistance);
        writer.Write (PilotSkillExperience);
        writer.Write (EngineeringSkillExperience);
        writer.Write (WeaponSkillExperience);
        writer.Write (ScienceSkillExperience);
        writer.Write (PilotSkillLevel);
        writer.Write (EngineeringSkillLevel);
        writer.Write (WeaponSkillLevel);
        writer.Write (ScienceSkillLevel);
        writer.Write (RepairRateBonus);
        writer.Write (BridgeMannedEvasionBonus);
        writer.Write (EngineMannedEvasionBonus);
        writer.Write (WeaponMannedAccuracyBonus);
        writer.Write (WeaponMannedRechargeBonus);
        writer.Write (ShieldMannedRechargeBonus);
        writer.Write (CloakMannedRechargeBonus);
        writer.Write (CloakMannedEvasionBonus);
        writer.Write (ExtraScienceSkillBonus);
        writer.Write (TutorialReferID);
        writer.Write (ExtraWeaponSkillBonus);
        // BinaryWriter.Write(string) cannot take null, so an empty or null name is written as
        // "Anonymous"; the CrewName field itself is left as it was.
        string name = CrewName;
        if (string.IsNullOrEmpty (name)) {
            name = "Anonymous";
        }
        writer.Write (name);
        writer.Write (BaseExtinguishRate);
        // Empty brief texts are written as "-" for the same reason, so a reload yields "-" rather
        // than an empty string.
        string _brief = ShortBriefText;
        if (string.IsNullOrEmpty (_brief)) {
            _brief = "-";
        }
        writer.Write (_brief);
        _brief = LongBriefText;
        if (string.IsNullOrEmpty (_brief)) {
            _brief = "-";
        }
        writer.Write (_brief);
        // Unlike the name and brief substitutions, this one also changes the field on this
        // instance.
        if (string.IsNullOrEmpty (DatabaseKey)) {
            DatabaseKey = EMPTY_DATABASE_KEY;
        }
        writer.Write (DatabaseKey);
        writer.Write (SurviveRate);
        writer.Write(RedemptionPrice);
        writer.Write (BonusHealRate);
        writer.Write(MoveSpeed);
        writer.Write (MarkPosX);
        writer.Write (MarkPosY);
    }

    /// <summary>
    /// Overwrites every persisted field with the values from other; string fields end up sharing
    /// the same immutable instances. A null argument throws on the first access. A new persisted
    /// field needs adding here as well as in RestoreData and WriteData.
    /// </summary>
    public void CopyFrom (CrewData other)
    {
        DatabaseKey = other.DatabaseKey;
        PosX = other.PosX;
        PosY = other.PosY;
        Health = other.Health;
        HealthDamages = other.HealthDamages;
        BaseHealth = other.BaseHealth;
        RedemptionPrice = other.RedemptionPrice;
        Style = other.Style;
        BaseRepairRate = other.BaseRepairRate;
        ExperienceBonus = other.ExperienceBonus;
        GasResistance = other.GasResistance;
        SonicResistance = other.SonicResistance;
        FireResistance = other.FireResistance;
        BonusHealRate = other.BonusHealRate;
        PilotSkillExperience = other.PilotSkillExperience;
        EngineeringSkillExperience = other.EngineeringSkillExperience;
        WeaponSkillExperience = other.WeaponSkillExperience;
        ScienceSkillExperience = other.ScienceSkillExperience;
        PilotSkillLevel = other.PilotSkillLevel;
        EngineeringSkillLevel = other.EngineeringSkillLevel;
        WeaponSkillLevel = other.WeaponSkillLevel;
        ScienceSkillLevel = other.ScienceSkillLevel;
        RepairRateBonus = other.RepairRateBonus;
        BridgeMannedEvasionBonus = other.BridgeMannedEvasionBonus;
        EngineMannedEvasionBonus = other.EngineMannedEvasionBonus;
        WeaponMannedAccuracyBonus = other.WeaponMannedAccuracyBonus;
        WeaponMannedRechargeBonus = other.WeaponMannedRechargeBonus;
        ShieldMannedRechargeBonus = other.ShieldMannedRechargeBonus;
        CloakMannedEvasionBonus = other.CloakMannedEvasionBonus;
        CloakMannedRechargeBonus = other.CloakMannedRechargeBonus;
        ExtraScienceSkillBonus = other.ExtraScienceSkillBonus;
        ExtraWeaponSkillBonus = other.ExtraWeaponSkillBonus;
        BaseExtinguishRate = other.BaseExtinguishRate;
        TutorialReferID = other.TutorialReferID;
        CrewName = other.CrewName;
        LongBriefText = other.LongBriefText;
        ShortBriefText = other.ShortBriefText;
        SurviveRate = other.SurviveRate;
        MoveSpeed = other.MoveSpeed;
        MarkPosX = other.MarkPosX;
        MarkPosY = other.MarkPosY;
    }

    /// <summary>
    /// Returns the larger of currentExp and 1000 × level². For example, level 3 gives 9000, so a
    /// currentExp of 5000 becomes 9000 while 12000 stays 12000. The square is computed in float by
    /// Mathf.Pow and rounded back to an int.
    /// </summary>
    public static int CalculateExperienceWithTakePanelty (int level, int currentExp)
    {
        const int baseexp = 1000;
        int require = baseexp * Mathf.RoundToInt (Mathf.Pow ((float)level, 2));
        return require >= currentExp ? require : currentExp;
    }

    /// <summary>
    /// Experience threshold for levels 0 to 10; for example, level 2 needs 1500 and level 10 needs
    /// 60000. Integer math evaluates baseexp * 1 / 2 left to right as 500. Any other level,
    /// including negative ones, returns 0.
    /// </summary>
    public static int CalculateRequiredExperienceForLevel (int level)
    {
        const int baseexp = 1000;
        switch (level) {
        case 0:
            return 0;
        case 1:
            return baseexp * 1 / 2;
        case 2:
            return baseexp * 3 / 2;
        case 3:
            return baseexp * 5;
        case 4:
            return baseexp * 10;
        case 5:
            return baseexp * 15;
        case 6:
            return baseexp * 20;
        case 7:
            return baseexp * 25;
        case 8:
            return baseexp * 30;
        case 9:
            return baseexp * 40;
        case 10:
            return baseexp * 60;
        }
        return 0;
    }

    /// <summary>
    /// Walks levels 0 to 10 upward and returns the highest level whose threshold does not exceed
    /// exp. For exp 2000, the thresholds 0, 500 and 1500 are lower and 5000 at level 3 is higher,
    /// so it returns 2; exp 1500 matches level 2 exactly. Negative exp gives 0 through Mathf.Max,
    /// and 60000 or more leaves the loop as 10.
    /// </summary>
    public static byte FindNearestMinimumLevel (int exp)
    {
        for (int i = 0; i <= 10; ++i) {
            int test = CalculateRequiredExperienceForLevel (i);
            if (test == exp) {
                return (byte)i;
            }
            if (test > exp) {
                return (byte)Mathf.Max (0, i - 1);
            }
        }
        return (byte)10;
    }

    /// <summary>
    /// Integer Random.Range excludes its maximum, so BaseHealth is 20–79, Style 0–11 (palette 0
    /// only), BaseRepairRate a whole number from 1 to 4, skill levels 1–2 and experience 1–49.
    /// Random.value gives 0–1 for the bonus fields, and position and Health keep their defaults.
    /// </summary>
    public static CrewData CreateRandomData ()
    {
        CrewData data = new CrewData ();
        data.BaseHealth = (byte)Random.Range (20, 80);
        data.Style = (byte)Random.Range (0, 12);
        data.BaseRepairRate = Random.Range (1, 5);
        data.ExperienceBonus = Random.value;
        data.GasResistance = Random.value;
        data.SonicResistance = Random.value;
        data.FireResistance = Random.value;
        data.PilotSkillExperience = Random.Range (1, 50);
        data.EngineeringSkillExperience = Random.Range (1, 50);
        data.WeaponSkillExperience = Random.Range (1, 50);
        data.ScienceSkillExperience = Random.Range (1, 50);
        data.PilotSkillLevel = (byte)Random.Range (1, 3);
        data.EngineeringSkillLevel = (byte)Random.Range (1, 3);
        data.WeaponSkillLevel = (byte)Random.Range (1, 3);
        data.ScienceSkillLevel = (byte)Random.Range (1, 3);
        data.RepairRateBonus = Random.value;
        data.BridgeMannedEvasionBonus = Random.value;
        data.EngineMannedEvasionBonus = Random.value;
        data.WeaponMannedAccuracyBonus = Random.value;
        data.WeaponMannedRechargeBonus = Random.value;
        data.ShieldMannedRechargeBonus = Random.value;
        data.CloakMannedRechargeBonus = Random.value;
        data.CloakMannedEvasionBonus = Random.value;
        data.ExtraScienceSkillBonus = Random.value;
        data.ExtraWeaponSkillBonus = Random.value;
        // The name depends on the character type, so Style must be assigned before this line.
        data.CrewName = Crew.GetRandomCrewName (GetCharacterTypeFromCrewStyle (data.Style));
        data.RedemptionPrice = Random.Range (1, 200);
        data.BonusHealRate = 0f;
        data.BaseExtinguishRate = 0.25f;
        data.SurviveRate = Random.value * 100f;
        data.MoveSpeed = Random.value * 100f;
        return data;
    }

    /// <summary>
    /// Groups character types into races, with each cyborg variant sharing the race of its base
    /// type. Any type not listed, such as Vip, yields Unknown.
    /// </summary>
    public static CrewRaceEnum GetCrewRaceFromCharacterType (CharacterType characterType)
    {
        switch (characterType) {
        case CharacterType.CommonF:
        case CharacterType.CommonM:
        case CharacterType.Siamese:
        case CharacterType.CommonFCyborg:
        case CharacterType.CommonMCyborg:
        case CharacterType.SiameseCyborg:
            return CrewRaceEnum.Cat;
        case CharacterType.Leo:
        case CharacterType.LeoCyborg:
            return CrewRaceEnum.Leo;
        case CharacterType.Lynx:
        case CharacterType.LynxCyborg:
            return CrewRaceEnum.Lynx;
        case CharacterType.Panther:
        case CharacterType.PantherCyborg:
            return CrewRaceEnum.Panther;
        case CharacterType.Pirate:
            return CrewRaceEnum.Pirate;
        case CharacterType.Rebel:
        case CharacterType.RebelLeader:
        case CharacterType.RebelCyborg:
            return CrewRaceEnum.Rebel;
        case CharacterType.Wolf:
        case CharacterType.WolfCommander:
        case CharacterType.WolfLady:
            return CrewRaceEnum.Wolf;
        case CharacterType.Foxy:
            return CrewRaceEnum.Fox;
        default:
            return CrewRaceEnum.Unknown;
        }
    }

    /// <summary>
    /// Decodes the type part of a style into one of 21 character types; for example, style 255
    /// gives 255 % 21 = 3, Lynx. The index order here matches the sprite names in
    /// GetCrewSpritePrefab.
    /// </summary>
    public static CharacterType GetCharacterTypeFromCrewStyle (byte style)
    {
        CharacterType characterType = CharacterType.CommonF;
        switch (style % 21) {
        case 0:
            characterType = CharacterType.CommonF;
            break;
        case 1:
            characterType = CharacterType.CommonM;
            break;
        case 2:
            characterType = CharacterType.Leo;
            break;
        case 3:
            characterType = CharacterType.Lynx;
            break;
        case 4:
            characterType = CharacterType.Panther;
            break;
        case 5:
            characterType = CharacterType.Pirate;
            break;
        case 6:
            characterType = CharacterType.Rebel;
            break;
        case 7:
            characterType = CharacterType.RebelLeader;
            break;
        case 8:
            characterType = CharacterType.Siamese;
            break;
        case 9:
            characterType = CharacterType.Vip;
            break;
        case 10:
            characterType = CharacterType.Wolf;
            break;
        case 11:
            characterType = CharacterType.WolfCommander;
            break;
        case 12:
            characterType = CharacterType.CommonFCyborg;
            break;
        case 13:
            characterType = CharacterType.CommonMCyborg;
            break;
        case 14:
            characterType = CharacterType.LeoCyborg;
            break;
        case 15:
            characterType = CharacterType.LynxCyborg;
            break;
        case 16:
            characterType = CharacterType.PantherCyborg;
            break;
        case 17:
            characterType = CharacterType.RebelCyborg;
            break;
        case 18:
            characterType = CharacterType.SiameseCyborg;
            break;
        case 19:
            characterType = CharacterType.Foxy;
            break;
        case 20:
            characterType = CharacterType.WolfLady;
            break;
        }
        return characterType;
    }

    /// <summary>
    /// A byte style allows palettes 0 to 12, since 255 / 21 = 12.
    /// </summary>
    public static int GetColorPaletteFromCrewStyle (byte style)
    {
        return style / 21;
    }

    /// <summary>
    /// Static cache shared by all crews and keyed by type index 0–20. Each prefab is requested from
    /// Resources once per run, and a failed load stores null, which is not retried.
    /// </summary>
    private static Dictionary<int,GameObject> mCrewSpritePrefab = new Dictionary<int, GameObject>(21);
    
    /// <summary>
    /// Uses only the type part of crewStyle, so styles 2, 23 and 44 share one prefab. Prefabs load
    /// from "CrewSprite/&lt;name&gt;" under a Resources folder.
    /// </summary>
    public static GameObject GetCrewSpritePrefab (byte crewStyle)
    {
        string prefabString = string.Empty;
        int index = crewStyle % 21;
        switch (index) {
        case 0:
            prefabString = "CommonFSprite";
            break;
        case 1:
            prefabString = "CommonMSprite";
            break;
        case 2:
            prefabString = "LeoSprite";
            break;
        case 3:
            prefabString = "LynxSprite";
            break;
        case 4:
            prefabString = "PantherSprite";
            break;
        case 5:
            prefabString = "PirateSprite";
            break;
        case 6:
            prefabString = "RebelSprite";
            break;
        case 7:
            prefabString = "RebelLeaderSprite";
            break;
        case 8:
            prefabString = "SiameseSprite";
            break;
        case 9:
            prefabString = "VipSprite";
            break;
        case 10:
            prefabString = "WolfSprite";
            break;
        case 11:
            prefabString = "WolfCommanderSprite";
            break;
        case 12:
            prefabString = "CommonFCyborgSprite";
            break;
        case 13:
            prefabString = "CommonMCyborgSprite";
            break;
        case 14:
            prefabString = "LeoCyborgSprite";
            break;
        case 15:
            prefabString = "LynxCyborgSprite";
            break;
        case 16:
            prefabString = "PantherCyborgSprite";
            break;
        case 17:
            prefabString = "RebelCyborgSprite";
            break;
        case 18:
            prefabString = "SiameseCyborgSprite";
            break;
        case 20:
            prefabString = "WolfLadySprite";
            break;
        case 19:
            prefabString = "FoxySprite";
            break;
        default:
            Debug.LogError ("Given CrewStyle does not match any CrewType");
            break;
        }
        if (! mCrewSpritePrefab.ContainsKey(index)) {
            string path = "CrewSprite/" + prefabString;
            Debug.Log ("Load crew sprite prefab: " + path);
            GameObject spritePrefab = Resources.Load (path) as GameObject;
            mCrewSpritePrefab.Add (index, spritePrefab);
        }
        return mCrewSpritePrefab [index];
    }
    #endregion
}
}
