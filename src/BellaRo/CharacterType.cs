/*
 * Names the character types; members take implicit values from zero in declared order, so
 * inserting one renumbers those after it.
 */
namespace BellaRo
{
    public enum CharacterType
    {
        CommonF,
        CommonM,
        Leo,
        Lynx,
        Panther,
        Pirate,
        Rebel,
        RebelLeader,
        Siamese,
        Vip,
        Wolf,
        WolfCommander,
        /// <summary>
        /// Cyborg variants exist for only seven of the base types.
        /// </summary>
        CommonFCyborg,
        CommonMCyborg,
        LeoCyborg,
        LynxCyborg,
        PantherCyborg,
        RebelCyborg,
        SiameseCyborg,
        Foxy,
        WolfLady
    }
}
