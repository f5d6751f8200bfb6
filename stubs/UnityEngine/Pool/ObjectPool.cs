// Stand-in for Unity's UnityEngine.Pool (not Unity): a stack-based object pool with Unity's ObjectPool semantics.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool;

public interface IObjectPool<T> where T : class
{
    int CountInactive { get; }

    T Get();

    void Release(T element);

    void Clear();
}

public class ObjectPool<T> : IDisposable, IObjectPool<T> where T : class
{
    private readonly List<T> _stack;
    private readonly Func<T> _createFunc;
    private readonly Action<T> _actionOnGet;
    private readonly Action<T> _actionOnRelease;
    private readonly Action<T> _actionOnDestroy;
    private readonly int _maxSize;
    private readonly bool _collectionCheck;

    public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
        Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
    {
        if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
        _stack = new List<T>(defaultCapacity);
        _createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
        _actionOnGet = actionOnGet;
        _actionOnRelease = actionOnRelease;
        _actionOnDestroy = actionOnDestroy;
        _maxSize = maxSize;
        _collectionCheck = collectionCheck;
    }

    public int CountAll { get; private set; }
    public int CountActive => CountAll - CountInactive;
    public int CountInactive => _stack.Count;

    public T Get()
    {
        T element;
        if (_stack.Count == 0)
        {
            element = _createFunc();
            CountAll++;
        }
        else
        {
            element = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
        }
        _actionOnGet?.Invoke(element);
        return element;
    }

    public void Release(T element)
    {
        if (_collectionCheck && _stack.Contains(element))
            throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
        _actionOnRelease?.Invoke(element);
        if (CountInactive < _maxSize) _stack.Add(element);
        else
        {
            CountAll--;
            _actionOnDestroy?.Invoke(element);
        }
    }

    public void Clear()
    {
        if (_actionOnDestroy != null) foreach (var element in _stack) _actionOnDestroy(element);
        _stack.Clear();
        CountAll = 0;
    }

    public void Dispose() => Clear();
}
