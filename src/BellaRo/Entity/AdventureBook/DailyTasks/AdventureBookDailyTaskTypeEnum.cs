/*
 * Enumerates the kinds of adventure book daily task, valued from zero in declared order.
 */
namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public enum AdventureBookDailyTaskTypeEnum
    {
        DestroyAnyShip,
        DestroyPirateShip,
        DestroyRebelShip,
        DestroyWolfShip,
        DistressSignal,
        VisitOther,
        TheTraveler,
        Shopaholic,
        BattleWithFriend,
        GoldCollector,
        ArenaVisit,
        ArenaWin,
        MissileFire,
        EscapeBattle,
        DestroyEnemyWeapon,
        DestroyEnemyShield,
        DestroyEnemyBridge,
        AttackEnemy,
        SupportDeveloper,
        KillEnemyCrew,
        /// <summary>
        /// Unidentified is last, with implicit value twenty; the trailing comma adds no member.
        /// </summary>
        Unidentified,
    }
}
