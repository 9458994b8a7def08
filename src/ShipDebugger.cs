/*
 * Debug helper for a Ship on the same GameObject. Update finds the Ship lazily and fills per-type
 * module lists from its rooms. When TestDamageCrews is set, it damages the first crews on board
 * once per second. It also copies the current crew count into TotalCrews every frame.
 */
using UnityEngine;
using BellaRo;
using System.Collections.Generic;

public class ShipDebugger : MonoBehaviour
{

    public Ship mShip = null;

    public List<ShieldModule> ShieldModules = null;
    public List<WeaponModule> WeaponModules = null;
    public List<VIPModule> VIPModules = null;
    public List<EngineModule> EngineModules = null;
    public List<PrisonModule> PrisonModules = null;

    public bool TestFireBullet = false;
    public byte TestFireBulletBreachChance = 0;
    public byte TestFireBulletType;
    float mBulletFireInterval = 0f;

    public bool TestDamageCrews = false;
    public int TestDamageTotalCrewsAtOnce = 0;
    public int TestDamageCrewsDamageValue = 0;
    float mDamageCrewsInterval = 1f;

    public int TotalCrews = 0;

    void Start()
    {

    }

    void Awake()
    {
        TestFireBullet = false;
        TestFireBulletType = 1;
    }

    void OnEnable()
    {
        // Clearing the ship makes the next Update look it up again and rebuild every module list.
        mShip = null;
        mBulletFireInterval = 3f;
        mDamageCrewsInterval = 1f;
    }

    public List<T> FindModules<T>(Ship ship, byte roomType) where T : Module
    {
        List<Room> rooms = ship.FindRooms(roomType);
        List<T> modules = new List<T>(rooms.Count);

        foreach (Room r in rooms)
        {
            // A room whose module is not a T adds null, so the list always has one entry per room.
            modules.Add(r.Module as T);
        }

        return modules;
    }

    void Update()
    {
        // ship
        if (mShip == null)
        {
            mShip = GetComponent<Ship>();
            if (mShip != null)
            {
                ShieldModules = FindModules<ShieldModule>(mShip, 8);
                WeaponModules = FindModules<WeaponModule>(mShip, 3);
                VIPModules = FindModules<VIPModule>(mShip, 15);
                EngineModules = FindModules<EngineModule>(mShip, 4);
                PrisonModules = FindModules<PrisonModule>(mShip, 14);
            }
        }

        // The interval is reset to 1 after each hit, so this condition holds for as long as
        // testing stays on.
        if (TestDamageCrews && mDamageCrewsInterval > 0f)
        {
            mDamageCrewsInterval -= Time.deltaTime;
            if (mDamageCrewsInterval <= 0f)
            {
                // Example: TestDamageTotalCrewsAtOnce 5 with 3 crews on board damages 3; a value
                // of 0 or less damages none.
                int limit = Mathf.Min(TestDamageTotalCrewsAtOnce, mShip.Team.CrewsOnBoard.Count);
                for (int i = 0; i < limit; ++i)
                {
                    Crew crew = mShip.Team.CrewsOnBoard[i];
                    // The damage value is passed as a byte, so values above 255 wrap; 300 becomes
                    // 44.
                    crew.OnReceiveDamage((byte)TestDamageCrewsDamageValue, 1);
                }

                mDamageCrewsInterval = 1f;
            }
        }

        // This line runs every frame, so it expects the Ship component to be present.
        TotalCrews = mShip.Team.CrewsOnBoard.Count;
    }
}
