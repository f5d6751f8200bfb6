// Stand-in for Unity's UnityEngine.Pool (not Unity): a stack-based object pool with Unity's ObjectPool semantics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Pool;

public interface IObjectPool<T> where T : class
{
    T Get();

    void Release(T element);

    void Clear();
}

public class ObjectPool<T> : IObjectPool<T> where T : class
{
    private readonly Stack<T> _stack = new Stack<T>();
    private readonly Func<T> _createFunc;
    private readonly Action<T> _actionOnGet;
    private readonly Action<T> _actionOnRelease;
    private readonly Action<T> _actionOnDestroy;
    private readonly int _maxSize;

    public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
        Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
    {
        _createFunc = createFunc;
        _actionOnGet = actionOnGet;
        _actionOnRelease = actionOnRelease;
        _actionOnDestroy = actionOnDestroy;
        _maxSize = maxSize;
    }

    public T Get()
    {
        var element = _stack.Count == 0 ? _createFunc() : _stack.Pop();
        _actionOnGet?.Invoke(element);
        return element;
    }

    /// <summary>
    /// collectionCheck is ignored, so an element released twice is pushed twice. Unity throws in
    /// that case when collectionCheck is on.
    /// </summary>
    public void Release(T element)
    {
        _actionOnRelease?.Invoke(element);
        if (_stack.Count < _maxSize) _stack.Push(element);
        else _actionOnDestroy?.Invoke(element);
    }

    public void Clear()
    {
        if (_actionOnDestroy != null) foreach (var element in _stack.Reverse()) _actionOnDestroy(element);
        _stack.Clear();
    }
}
