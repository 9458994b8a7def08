/*
 * Exposes two checks on an adventure book entry: whether claimed and whether completed.
 */
namespace BellaRo.Entity.AdventureBook
{
    public interface IAdventureBookEntry
    {
        bool WasClaimed();
        bool IsCompleted();
    }
}
