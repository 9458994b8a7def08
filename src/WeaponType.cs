/// <summary>
/// Five weapon kinds numbered 0 to 4 in declaration order; inserting one shifts later values.
/// </summary>
public enum WeaponType
{
    Gun,
    Missile,
    Beam,
    Bomb,
    ClusterMissile,
}
