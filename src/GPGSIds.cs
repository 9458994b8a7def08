/*
 * Fifteen achievement identifiers kept as string constants in one static class, so callers name
 * achievements by field instead of repeating literal ids.
 */
using GooglePlayGames.BasicApi;

/// <summary>
/// Static, so it cannot be instantiated; members are read as GPGSIds.fieldName.
/// </summary>
public static class GPGSIds
{
    /// <summary>
    /// Being const, each value is copied into calling code at compile time, so changing one needs
    /// every assembly that uses it rebuilt.
    /// </summary>
    public const string achievement_regular_commander = "ACHIEVEMENT_REGULAR_COMMANDER_ID";
    public const string achievement_new_commander = "ACHIEVEMENT_NEW_COMMANDER_ID";
    public const string achievement_beginners_luck = "ACHIEVEMENT_BEGINNERS_LUCK_ID";
    public const string achievement_breadwinner = "ACHIEVEMENT_BREADWINNER_ID";
    public const string achievement_veteran_commander = "ACHIEVEMENT_VETERAN_COMMANDER_ID";
    public const string achievement_explorer = "ACHIEVEMENT_EXPLORER_ID";
    public const string achievement_vip = "ACHIEVEMENT_VIP_ID";
    public const string achievement_space_commander = "ACHIEVEMENT_SPACE_COMMANDER_ID";
    public const string achievement_legendary_explorer = "ACHIEVEMENT_LEGENDARY_EXPLORER_ID";
    public const string achievement_great_explorer = "ACHIEVEMENT_GREAT_EXPLORER_ID";
    public const string achievement_pocket_money = "ACHIEVEMENT_POCKET_MONEY_ID";
    public const string achievement_big_spender = "ACHIEVEMENT_BIG_SPENDER_ID";
    public const string achievement_millionaire = "ACHIEVEMENT_MILLIONAIRE_ID";
    public const string achievement_supreme_commander = "ACHIEVEMENT_SUPREME_COMMANDER_ID";
    public const string achievement_customer = "ACHIEVEMENT_CUSTOMER_ID";
}
