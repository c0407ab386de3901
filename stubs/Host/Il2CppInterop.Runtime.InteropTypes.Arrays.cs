// Stand-in for Il2CppInterop.Runtime.InteropTypes.Arrays (host library API the mod calls): arrays wrap a managed T[].
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public partial class Il2CppArrayBase<T> : IEnumerable<T>
    {
        /// <summary>
        /// The elements are kept in a managed T[] in this stub, unlike Il2CppInterop, where the
        /// array wraps a pointer to native IL2CPP memory and the indexer reads and writes through
        /// it.
        /// </summary>
        protected readonly T[] items;
        protected Il2CppArrayBase(T[] items) { this.items = items; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public int Length => items.Length;
        // Like a native array, the managed copy is separate from it.
        public static implicit operator T[](Il2CppArrayBase<T> a) => a == null ? null : (T[])a.items.Clone();
        public virtual T this[int index] { get => items[index]; set => items[index] = value; }
    }
    public partial class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppReferenceArray(long size) : base(new T[size]) { }
        public Il2CppReferenceArray(T[] arr) : base((T[])arr.Clone()) { }
        public static implicit operator Il2CppReferenceArray<T>(T[] arr) => arr == null ? null : new(arr);
    }
    public partial class Il2CppStructArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }
        public Il2CppStructArray(T[] arr) : base((T[])arr.Clone()) { }
        public static implicit operator Il2CppStructArray<T>(T[] arr) => arr == null ? null : new(arr);
    }
}
