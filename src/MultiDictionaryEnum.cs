/*
 * Walks a list of values by index for MultiDictionary's foreach. Position starts at -1, so
 * MoveNext must run before Current reads the first value.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Enumerator over the values a MultiDictionary held when it was made.
/// </summary>
public class MultiDictionaryEnum<K1, K2, K3, V> : IEnumerator<V>
{
    private List<V> values;
    private int position = -1;

    public MultiDictionaryEnum(List<V> values)
    {
        this.values = values;
    }

    public V Current
    {
        get { return values[position]; }
    }

    object IEnumerator.Current
    {
        get { return Current; }
    }

    public bool MoveNext()
    {
        position++;
        // Goes false once position passes the last value, so an empty list ends on the first call.
        return position < values.Count;
    }

    public void Reset()
    {
        position = -1;
    }

    public void Dispose()
    {
    }
}
