/*
 * Looks up entity prefabs by their index field, building a dictionary from the entities array on
 * the first call and returning null for an unknown index; the generic form also returns null when
 * the prefab isn't a T.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The entity prefabs, found by their index.
/// </summary>
public class EntityMan : MonoBehaviour
{
    public ShEntity[] entities;

    private Dictionary<short, ShEntity> byIndex;

    public ShEntity GetEntity(short index)
    {
        if (byIndex == null)
        {
            byIndex = new Dictionary<short, ShEntity>();
            foreach (ShEntity entity in entities)
            {
                // A later prefab with the same index replaces an earlier one.
                byIndex[entity.index] = entity;
            }
        }
        ShEntity found;
        byIndex.TryGetValue(index, out found);
        return found;
    }

    public T GetEntity<T>(short index) where T : ShEntity
    {
        return GetEntity(index) as T;
    }
}
