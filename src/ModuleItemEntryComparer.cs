using System.Collections.Generic;

public class ModuleItemEntryComparer : IComparer<ModuleItemEntry>
{
    private BellaRo.ModuleItemComparer comparer = new BellaRo.ModuleItemComparer();

    /// <summary>
    /// Entries without an item sort ahead of those with one; when both are null, x is still
    /// reported as smaller, so the order between them is not symmetric.
    /// </summary>
    public int Compare(ModuleItemEntry x, ModuleItemEntry y)
    {
        if (x.item == null)
        {
            return -1;
        }

        if (y.item == null)
        {
            return 1;
        }

        return comparer.Compare(x.item, y.item);
    }
}
