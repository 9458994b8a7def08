using System.Collections.Generic;

public class ModuleItemEntryComparer : IComparer<ModuleItemEntry>
{
    private BellaRo.ModuleItemComparer comparer = new BellaRo.ModuleItemComparer();

    /// <summary>
    /// Entries without an item sort ahead of those with one; when both are null, they
    /// compare as equal.
    /// </summary>
    public int Compare(ModuleItemEntry x, ModuleItemEntry y)
    {
        if (x.item == null)
        {
            return y.item == null ? 0 : -1;
        }

        if (y.item == null)
        {
            return 1;
        }

        return comparer.Compare(x.item, y.item);
    }
}
