using System.Collections.Generic;
using UnityEngine;

namespace Terrain_AutoDDS
{
    /// <summary>
    /// The steps of WorldModule's streaming, in the order its Update walks them.
    /// </summary>
    public enum WorldModuleState
    {
        NotInitialized,
        Initializing,
        BaseInitLaunched,
        WaitingForBaseInit,
        BaseInitialized,
        CacheInitLaunched,
        WaitingForCacheInit,
        CacheInitialized,
        GPUBuffertsInitialized,
        JustInitialized,
        NodeListJustComputed,
        CacheSizeError,
        ReadyToRequest,
        ThreadsReady,
        ThreadsLaunched,
        WaitingForRequestedData,
        RequestedDataRetrieved,
        TexturesReady,
        GPUBuffertsJustSet,
        MeshDataJustUpdated
    }

    /// <summary>
    /// A dictionary shared between the main thread and the loader threads.
    /// </summary>
    public class SyncDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> mDict;
        private readonly object mLock = new object();

        public SyncDictionary(int capacity)
        {
            mDict = new Dictionary<TKey, TValue>(capacity);
        }

        public void Add(TKey key, TValue value)
        {
            lock (mLock)
            {
                mDict.Add(key, value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (mLock)
            {
                return mDict.ContainsKey(key);
            }
        }

        public bool Remove(TKey key)
        {
            lock (mLock)
            {
                return mDict.Remove(key);
            }
        }

        public TValue this[TKey key]
        {
            get { lock (mLock) { return mDict[key]; } }
            set { lock (mLock) { mDict[key] = value; } }
        }
    }

    /// <summary>
    /// What the minmax summary says of a tile: its altitudes and its files.
    /// </summary>
    public class NodeStaticData
    {
        public int minAltitude;
        public int maxAltitude;
        public string rgbPath;
        public string hPath;
        public bool rgbExistsOnDisk;
        public bool heightmapExistsOnDisk;
    }

    public class ByteLoaderThreadInfo
    {
    }

    /// <summary>
    /// Scale (xy) and offset (zw) of the forest texture.
    /// </summary>
    public struct ForestConfig
    {
        public Vector4 m_ScaleOffset;
    }
}
