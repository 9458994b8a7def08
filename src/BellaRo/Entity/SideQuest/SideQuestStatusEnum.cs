/*
 * Side quest states, valued Unseen zero, Seen one and Completed two.
 */
namespace BellaRo.Entity.SideQuest
{
    public enum SideQuestStatusEnum
    {
        Unseen,
        Seen,
        Completed
    }
}
