// Part of the stand-in for the Unity engine (not Unity's code): Unity.Collections.NativeArray<T>, here a
// view on a texture's raw bytes.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        readonly byte[] mBytes;
        internal NativeArray(byte[] bytes) { mBytes = bytes; }
        public int Length { get { return mBytes.Length / Marshal.SizeOf(typeof(T)); } }
        // Unity throws when the lengths differ.
        public void CopyFrom(T[] array)
        {
            if (Buffer.ByteLength(array) != mBytes.Length) throw new ArgumentException("source and destination length must be the same");
            Buffer.BlockCopy(array, 0, mBytes, 0, mBytes.Length);
        }
    }
}
