using System.Collections.ObjectModel;

/// <summary>
/// Entities keyed by their network ID.
/// </summary>
public class EntityCollection : KeyedCollection<short, ShEntity>
{
    protected override short GetKeyForItem(ShEntity item)
    {
        return item.ID;
    }
}
