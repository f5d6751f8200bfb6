// Stand-in for ObservableCollections.R3 (not ObservableCollections.R3): R3 observables of an ObservableDictionary's additions.
using System;
using ObservableCollections;

namespace R3;

public readonly record struct DictionaryAddEvent<TKey, TValue>(TKey Key, TValue Value);

public static class ObservableCollectionR3Extensions
{
    public static Observable<DictionaryAddEvent<TKey, TValue>> ObserveDictionaryAdd<TKey, TValue>(this ObservableDictionary<TKey, TValue> source) =>
        Observable.Create<DictionaryAddEvent<TKey, TValue>>(observer =>
        {
            Action<TKey, TValue> handler = (key, value) => observer.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
            source.Added += handler;
            return Disposable.Create(() => source.Added -= handler);
        });
}
