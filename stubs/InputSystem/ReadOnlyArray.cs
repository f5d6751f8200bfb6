// Stand-in for Unity's Input System package (not the Input System): read-only array view.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] _array;

        public ReadOnlyArray(TValue[] array)
        {
            _array = array;
        }

        public int Count => _array?.Length ?? 0;

        /// <summary>
        /// An out-of-range index throws IndexOutOfRangeException here; the Input System throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TValue this[int index] => (_array ?? System.Array.Empty<TValue>())[index];

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(_array ?? System.Array.Empty<TValue>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}
