/*
 * Lists crew races; Unknown is last, with implicit value ten.
 */
namespace BellaRo
{
    public enum CrewRaceEnum
    {
        Cat,
        Leo,
        Lynx,
        Panther,
        Pirate,
        Wolf,
        Rebel,
        Fox,
        Cheetah,
        Tiger,
        Unknown
    }
}
