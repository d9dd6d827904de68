using System.Collections.Generic;

/// <summary>
/// A dictionary with a key of three parts.
/// </summary>
public class MultiDictionary<K1, K2, K3, V>
{
    private Dictionary<(K1, K2, K3), V> dictionary = new Dictionary<(K1, K2, K3), V>();

    public int Count
    {
        get { return dictionary.Count; }
    }

    public V this[K1 key1, K2 key2, K3 key3]
    {
        get { return dictionary[(key1, key2, key3)]; }
        set { dictionary[(key1, key2, key3)] = value; }
    }

    public bool ContainsKey(K1 key1, K2 key2, K3 key3)
    {
        return dictionary.ContainsKey((key1, key2, key3));
    }

    public bool Remove(K1 key1, K2 key2, K3 key3)
    {
        return dictionary.Remove((key1, key2, key3));
    }

    public void Clear()
    {
        dictionary.Clear();
    }

    /// <summary>
    /// Enumerates a copy of the values, so the dictionary may change during the enumeration.
    /// </summary>
    public MultiDictionaryEnum<K1, K2, K3, V> GetEnumerator()
    {
        return new MultiDictionaryEnum<K1, K2, K3, V>(new List<V>(dictionary.Values));
    }
}
