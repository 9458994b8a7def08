/*
 * Shield kinds: None, Laser, Missile, or Both covering the two.
 */
namespace BellaRo
{
    public enum ShieldType
    {
        None,
        Laser,
        Missile,
        Both
    }
}
