/*
 * Scores a ship's strength level from battle results, and sets up and tears down the two teams
 * such a battle needs. Initialize creates an evaluated team and an opposing team that point at
 * each other as enemies. LoadTeamFromFile restores a team from a binary file, registers its ship
 * and crew as game agents and readies the ship for combat. UpdateEvaluate advances every agent and
 * the game's teams by one step, and RemoveShipFromTeam and Dispose unregister them again. Two
 * static overloads turn DPS or HP outcomes into a score level.
 */
using BellaRo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ShipEvaluator : IDisposable
{
    const float SIMULATE_ELAPSE_FRAME_TIME = 0.1f;
    const float EVALUATE_ROUND_TIME_UP = 300f; //5分で時間切れ

    const float MAX_DIF_DPS = 1f;
    const float MIN_DIF_DPS = -1f;

    public Transform Container;

    public bool IsInProgress { get; private set; }

    private BellaRo.Team mEvaluateTeam;
    private BellaRo.Team mHamsterTeam;

    private BellaRo.Team mSavedTeam;
    private BellaRo.Team mSavedEnemyTeam;

    private bool mIsSomeShipDestroyed;

    private int mNumberOfTestingRound = 2;
    private int mBaseScoreLv = 5;
    private float mTotalBattleTime = 0.0f;
    private float mEvaluateShipScoreLvSum = 0.0f;

    public void Initialize()
    {
        mEvaluateTeam = new BellaRo.Team();
        // Directions 1 and 0 set the two sides apart, and each team's EnemyTeam points at the
        // other.
        mEvaluateTeam.Direction = 1;

        mHamsterTeam = new BellaRo.Team();
        mHamsterTeam.Direction = 0;

        mEvaluateTeam.EnemyTeam = mHamsterTeam;
        mHamsterTeam.EnemyTeam = mEvaluateTeam;
    }

    public IEnumerator BeginEvaluate(string evaluateTeamName, string hamsterTeamName, Action<float> getTeamLevelCallback)
    {
        // The flag is set and cleared within the first MoveNext, before the only yield, so it
        // already reads false whenever a caller can observe the coroutine. The callback receives
        // the current player's OverallProgress.
        IsInProgress = true;

        if(getTeamLevelCallback != null)
        {
            getTeamLevelCallback( Game.Current.CurrentPlayerProfile.OverallProgress);
        }
        IsInProgress = false;
        yield return null;
    }

    //交戦当事者が持っているスコアLv（戦力値）と交戦相手に対しての勝敗を見て交戦者のスコアLvの増減を決める
    public static void CalculateEvaluateScore(float baseScore, float time, float evaluateShipDPS, float hamsterShipDPS, out float scoreLv)
    {
        // A positive difDPS means the opposing value exceeds the evaluated ship's, which lowers
        // the score. The bands are checked from the largest difference down.
        var difDPS = hamsterShipDPS - evaluateShipDPS;
        
        // Example: base 5, hamster 0.5 and evaluated 0.4 give a difference of 0.1, which falls in
        // the 0.08 band for −3, making 2; a time of 80 then adds 1, for 3.
        scoreLv = baseScore;

        //評価したやつが相手をひねり潰した
        if(difDPS>= 0.12f )
        {
            scoreLv += -4f;
        }
        //評価したやつが相手をおおむね倒した
        else if (difDPS >= 0.08f)
        {
            scoreLv += -3f;
        }
        //評価したやつが相手をいくらか倒した
        else if (difDPS >= 0.05f)
        {
            scoreLv += -2f;
        }
        //決着が付かなかったけど、若干勝ち越した
        else if (difDPS >= 0.025f)
        {
            scoreLv += -1f;
        }
        //ほとんど互角
        else if (difDPS >= -0.025f)
        {
            scoreLv += 0f;
        }
        //決着が付かなかったけど、若干負け越した
        else if (difDPS >= -0.08f)
        {
            scoreLv += 1f;
        }
        //負けた
        else if (difDPS >= -0.12f)
        {
            scoreLv += 2f;
        }
        //完膚なきまでに負けた
        else
        {
            scoreLv += 3f;
        }
        
        // A positive difference adds 1 only at 75 seconds or more, and a zero or negative one adds
        // 1 only at 60 seconds or less.
        if(difDPS>0)
        {
            //時間が75秒を超えていた場合
            if (time >= 75f)
            {
                scoreLv += 1f;
            }
        }
        else
        {
            //時間が60秒以内の場合
            if (time <= 60f)
            {
                scoreLv += 1f;
            }
        }
        
        // The floor applies only when the evaluated ship dealt some DPS. At zero DPS the result
        // can stay at 1 or below; base 0 with a 0.2 difference at 80 seconds ends at −3.
        if (scoreLv <= 1f && evaluateShipDPS > 0f)
        {
            scoreLv = 2;
        }
    }

    //(古い計算式)
    //交戦当事者が持っているスコアLv（戦力値）と交戦相手に対しての勝敗を見て交戦者のスコアLvの増減を決める
    public static void CalculateEvaluateScore(float baseScore,float time, float currentWinnerShipHP, bool isWin, out float scoreLv)
    {
        // Bands on the winner's remaining HP fraction. With base 5, a win at 0.8 gives −3, plus 1
        // at 75 seconds or more, for 3; a loss where the winner holds 0.6 gives +3, plus 1 at 60
        // seconds or less, for 9.
        scoreLv = baseScore;

        if(isWin)
        {
            //相手をひねりつぶした
            if(currentWinnerShipHP >= 0.95f)
            {
                scoreLv+= -4;
            }
            //相手をおおむね倒した
            else if (currentWinnerShipHP >= 0.75f)
            {
                scoreLv += -3;
            }
            //相手をいくらか倒した
            else if (currentWinnerShipHP >= 0.5f)
            {
                scoreLv += -2;
            }
            //決着が付かなかったけど、若干勝ち越した
            else if (currentWinnerShipHP >= 0.25f)
            {
                scoreLv += -1;
            }
            //ボロ船に負けた時はレベル減少させない
            else
            {
                scoreLv += 0;
            }

            if (time >= 75f)
            {
                scoreLv += 1;
            }
        }
        else
        {
            //負けた
            if (currentWinnerShipHP >= 0.7f)
            {
                scoreLv += 4;
            }
            //完膚なきまでに負けた
            else if (currentWinnerShipHP >= 0.5f)
            {
                scoreLv += 3;
            }
            //大敗
            else if (currentWinnerShipHP >= 0.3f)
            {
                scoreLv += 2;
            }
            //敗北
            else if (currentWinnerShipHP > SIMULATE_ELAPSE_FRAME_TIME)
            {
                scoreLv += 1;
            }
            //負けてしまった
            else
            {
                scoreLv += 0;
            }
            
            if (time <= 60f)
            {
                scoreLv += 1;
            }
        }
        
        // Unlike the DPS overload, this floor is unconditional: any result at or below 1 becomes
        // 1.
        if (scoreLv <= 1f)
        {
            scoreLv = 1f;
        }
    }

    private void LoadTeamFromFile(BellaRo.Team team, string teamName, bool isEnemyTeam)
    {
        var shipDataFolder = FileManager.GetGameDataShipDataFolder();
        // The file is "<teamName>.team" in the ship data folder. When it is absent the method logs
        // and returns before ResetData, leaving the team as it was.
        var teamFilePath = Path.Combine(shipDataFolder, string.Format("{0}.team", teamName));

        if (!File.Exists(teamFilePath))
        {
            Debug.LogError(string.Format("Error file {0} not found", teamFilePath));
            return;
        }

        team.ResetData();

        using (BinaryReader reader = new BinaryReader(File.Open(teamFilePath, FileMode.Open)))
        {
            // The first Int32 is a length, which RestoreData receives together with the reader
            // positioned just after it.
            int dataLength = reader.ReadInt32();
            team.RestoreData(reader, dataLength);
        }

        Game.Current.AddAgent(team.Ship);
        //Team内のエージェントはGame内には存在しない
        for (var i = team.CrewsOnBoard.Count - 1; i >= 0; i--)
        {
            Game.Current.AddAgent(team.CrewsOnBoard[i]);
        }

        // The ship is parented to Battle.Current.Container, not to this class's Container field,
        // and the enemy side is placed 23 units along x.
        team.Ship.transform.parent = Battle.Current.Container;
        team.Ship.transform.localPosition = Vector3.zero;
        if(isEnemyTeam)
        {
            team.Ship.transform.localPosition = new Vector3(23f, 0f, 0f);
        }

        team.Ship.ReloadBonus();
        team.Ship.ReloadShield();
        team.Ship.ReloadEvasion();
        team.Ship.ReloadAccuracy();
        team.Ship.CalculateBoundingSphere();
        // Subscribed on every load; the handler only sets mIsSomeShipDestroyed.
        team.Ship.OnDestroyed += OnShipDestroyed;
        team.Ship.FullChargingEngineImmediately();

        team.Ship.HealthDamages = 0;
        team.Ship.ShieldDamages = 0;
        for(var i=0;i<team.Ship.Modules.Count;i++)
        {
            team.Ship.HealthDamages = 0;
        }
        for(var i=0;i<team.CrewsOnBoard.Count;i++)
        {
            team.CrewsOnBoard[i].HealthDamages = 0;
        }

        // Each load gives the team a fresh level-1 captain marked hostile, whichever side the team
        // is on.
        var captainCommon = Captain.CreateCaptain(1);
        team.SetCaptain(captainCommon);
        captainCommon.MakeHostile();
    }

    public void UpdateEvaluate(float deltaTime)
    {
        // Walks backwards by index, so an agent that removes itself during OnUpdate does not shift
        // the ones still to be visited.
        for (var i = Game.Current.Agents.Count - 1; i >= 0; i--)
        {
            var agent = Game.Current.Agents.ElementAt(i);
            agent.OnUpdate(deltaTime);
        }

        // Reads the teams held by Game.Current rather than this class's team fields, and updates
        // them after all agents.
        if (Game.Current.Team != null)
            Game.Current.Team.OnUpdate(deltaTime);
        if (Game.Current.EnemyTeam != null)
            Game.Current.EnemyTeam.OnUpdate(deltaTime);
    }

    private void OnShipDestroyed(Ship ship)
    {
        mIsSomeShipDestroyed = true;
    }

    public void RemoveShipFromTeam(BellaRo.Team team)
    {
        // Does nothing when the ship is already null.
        if(team.Ship != null)
        {
            for (var i = team.CrewsOnBoard.Count - 1; i >= 0; i--)
            {
                var agent = team.CrewsOnBoard[i];
                Game.Current.RemoveAgent(agent);
            }
            team.ClearOnBoardCrews();

            // Every bullet in the game is removed, not only this team's, so clearing one team also
            // clears the other side's shots.
            for (var i = Game.Current.Bullets.Count - 1; i >= 0; i--)
            {
                var agent = Game.Current.Bullets.ElementAt(i);
                Game.Current.RemoveAgent(agent);
            }

            Game.Current.RemoveAgent(team.Ship);
            team.Ship = null;
        }
    }

    public void Dispose()
    {
        // Both ships and crews are unregistered first; afterwards both team fields are null.
        RemoveShipFromTeam(mEvaluateTeam);
        RemoveShipFromTeam(mHamsterTeam);
        mHamsterTeam = null;
        mEvaluateTeam = null;
    }
}
