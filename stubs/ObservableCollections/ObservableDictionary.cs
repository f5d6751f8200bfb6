// Stand-in for Cysharp ObservableCollections (not ObservableCollections): a dictionary that tells its observers what was added.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObservableCollections;

/// <summary>
/// Raises Added only from Add; Remove raises nothing, and there is no indexer setter or Clear,
/// unlike the library.
/// </summary>
public sealed class ObservableDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

    internal event Action<TKey, TValue> Added;

    public int Count => _dictionary.Count;

    public IEnumerable<TKey> Keys => _dictionary.Keys;

    public IEnumerable<TValue> Values => _dictionary.Values;

    public TValue this[TKey key] => _dictionary[key];

    public void Add(TKey key, TValue value)
    {
        _dictionary.Add(key, value);
        Added?.Invoke(key, value);
    }

    public bool Remove(TKey key) => _dictionary.Remove(key);

    public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

    public bool TryGetValue(TKey key, out TValue value) => _dictionary.TryGetValue(key, out value);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
