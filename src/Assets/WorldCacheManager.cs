/*
 * Streams quadtree terrain tiles from disk into GPU texture arrays, keeping at most 510 tiles
 * resident. BuildStaticData first decodes a binary summary file into per-tile records: which data
 * exists on disk, the altitude range and the file paths. Each request cycle then runs
 * PrepareRequests, PrepareThreads, LaunchThreads, WaitForRequestedData polled until all data has
 * arrived, MakeTexturesFromRetrievedData repeated until TexturesReady, and finally
 * UpdateTextureArray. Slots are assigned with first-in-first-out eviction, and thread pool workers
 * read raw bytes into shared dictionaries while a locked completion counter tracks them. The main
 * thread uploads those bytes into "dirty" arrays, then copies the written slots into the live
 * arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Unity.Collections;
using UnityEngine;

namespace Terrain_AutoDDS
{
    public class WorldCacheManager
    {
        /// <summary>
        /// Staging RGB array: MakeTexturesFromRetrievedData writes new tiles here, and
        /// UpdateTextureArray later copies the written slots into rgbTextureArray.
        /// </summary>
        public Texture2DArray rgbTextureArrayDirty;
        /// <summary>
        /// Live RGB array. Slot 0 gets every mip of the no-data DDS in the constructor; other slots
        /// change only in UpdateTextureArray.
        /// </summary>
        public Texture2DArray rgbTextureArray;
        /// <summary>
        /// Staging heightmap array, filled and copied the same way as rgbTextureArrayDirty.
        /// </summary>
        public Texture2DArray heightmapTextureArrayDirty;
        /// <summary>
        /// Live heightmap array. Slot 0 holds the no-data heightmap.
        /// </summary>
        public Texture2DArray heightmapTextureArray;
        /// <summary>
        /// Slots written since the last UpdateTextureArray; it may contain 0 and duplicates.
        /// </summary>
        public List<int> writtenIndices;
        /// <summary>
        /// Tile ident to slot; 0 means the tile has no RGB on disk and shares the no-data slot.
        /// </summary>
        public Dictionary<string, int> ident2texarrayMapper;
        /// <summary>
        /// Holds slots 1 to 510; slot 0 is never queued and slot 511 is never enqueued.
        /// </summary>
        private Queue<int> freeTexArrayIndices;

        public DDSInfoAndData ddsInfoAndData;

        private int textureArraySize = 512;

        // Free slots of the texture arrays: 1 to 510 (slot 0 holds the no-data tile)
        public int cacheSize = 510;

        /// <summary>
        /// Side length of the square R16 heightmaps, taken from the no-data raw file.
        /// </summary>
        public int mntSideSize;

        /// <summary>
        /// Mapped idents in the order they were first mapped; PrepareRequests evicts from the head.
        /// </summary>
        private Queue<string> idCachedQueue;
        /// <summary>
        /// Elevation bytes for each mapped ident: the no-data heightmap until the tile's own raw
        /// file has been uploaded.
        /// </summary>
        public Dictionary<string, byte[]> nodeStreamedElevationDataDict;
        /// <summary>
        /// Filled by BuildStaticData; it holds only tiles with a heightmap or RGB on disk.
        /// </summary>
        public SyncDictionary<string, NodeStaticData> nodeStaticDataDict;

        public string minmaxfilepath;
        public Texture2D dummyRawHeightmapTex;
        public byte[] dummyRawHeightmapBytes;
        public Texture2D dummyRGBTex;
        public Texture2D forestText;


        /// <summary>
        /// Filled by thread pool workers, keyed by ident, and drained by
        /// MakeTexturesFromRetrievedData.
        /// </summary>
        private SyncDictionary<string, byte[]> rgbRequestsSyncDict;
        private SyncDictionary<string, byte[]> hRequestsSyncDict;

        /// <summary>
        /// Known tiles still to be loaded and uploaded; MakeTexturesFromRetrievedData consumes the
        /// list from the front.
        /// </summary>
        public List<string> requestedNodes;

        public string msg;
        public string dbg;
        public string strNbOfRequestedNodes;
        private ByteLoaderThreadInfo threadInfoMNT;
        private ByteLoaderThreadInfo threadInfoRGB;
        private readonly object counterSyncLock = new object();

        public float fpskept = 1;

        public int maxTilesPerFrame = 20;

        /// <summary>
        /// Completion count for the current batch. Each requested node adds exactly two, one per
        /// data kind, whether that kind is loaded or absent.
        /// </summary>
        private volatile int threadCounter = 0;

        private string mntRootPath;
        private string rgbRootPath;

        public bool isReady = false;
        private string[] prefetchedArray;

        private Texture2D textureMNT;
        private Texture2D textureRGB;

        private int addedNodes;

        private int lastThreadIdxLaunched;
        public int lastProcessedNodeIdx;
        /// <summary>
        /// The no-data files fix every size and format. The DDS gives the width, height, format and
        /// mips of the RGB arrays and their staging texture. The raw file's length gives the R16
        /// side length.
        /// </summary>
        public WorldCacheManager(string summaryFilePath, string mnt, string rgb,
                                 string mntNodataFilePath, string rgbNodataFilePath,
                                 string forestFilePath)
        {
            mntRootPath = mnt;
            rgbRootPath = rgb;
            minmaxfilepath = summaryFilePath;
            idCachedQueue = new Queue<string>();
            nodeStreamedElevationDataDict = new Dictionary<string, byte[]>();
            nodeStaticDataDict = new SyncDictionary<string, NodeStaticData>(10);
            rgbRequestsSyncDict = new SyncDictionary<string, byte[]>(10);
            hRequestsSyncDict = new SyncDictionary<string, byte[]>(10);
            requestedNodes = new List<string>();
            freeTexArrayIndices = new Queue<int>();

            ddsInfoAndData = DDSHandler.ReadDDSInfoAndDataFromFile(rgbNodataFilePath);
            dummyRGBTex = new Texture2D(ddsInfoAndData.width, ddsInfoAndData.height, ddsInfoAndData.format, true);
            dummyRGBTex.wrapMode = TextureWrapMode.Clamp;
            dummyRGBTex.LoadRawTextureData(ddsInfoAndData.imageDataBytes);
            dummyRGBTex.Apply();

            dummyRawHeightmapBytes = System.IO.File.ReadAllBytes(mntNodataFilePath);
            // Two bytes per sample in a square, e.g. 2×257×257 = 132098 bytes gives a side of 257;
            // any other length truncates the square root.
            mntSideSize = (int)Mathf.Sqrt(dummyRawHeightmapBytes.Length / 2); //Short data
            dummyRawHeightmapTex = new Texture2D(mntSideSize, mntSideSize, TextureFormat.R16, false);
            dummyRawHeightmapTex.filterMode = FilterMode.Point;
            dummyRawHeightmapTex.wrapMode = TextureWrapMode.Clamp;
            dummyRawHeightmapTex.LoadRawTextureData(dummyRawHeightmapBytes);
            dummyRawHeightmapTex.Apply();

            // The forest mask is optional; an empty path or a missing file leaves forestText null.
            if (forestFilePath.Length > 0 && System.IO.File.Exists(forestFilePath))
            {
                byte[] forestBytes;
                forestBytes = System.IO.File.ReadAllBytes(forestFilePath);
                // LoadImage resizes this 2x2 placeholder to the decoded image; the final argument
                // makes the texture linear.
                this.forestText = new Texture2D(2, 2, TextureFormat.Alpha8, true, true);
                ImageConversion.LoadImage(forestText, forestBytes);
                forestText.Apply();
            }

            threadInfoMNT = new ByteLoaderThreadInfo();
            threadInfoRGB = new ByteLoaderThreadInfo();

            rgbTextureArray = new Texture2DArray(ddsInfoAndData.width, ddsInfoAndData.height, textureArraySize,
                                                 ddsInfoAndData.format, true);
            rgbTextureArray.filterMode = FilterMode.Trilinear;
            rgbTextureArray.wrapMode = TextureWrapMode.Clamp;

            rgbTextureArrayDirty = new Texture2DArray(ddsInfoAndData.width, ddsInfoAndData.height, textureArraySize,
                                                      ddsInfoAndData.format, true);
            rgbTextureArrayDirty.filterMode = FilterMode.Trilinear;
            rgbTextureArrayDirty.wrapMode = TextureWrapMode.Clamp;


            heightmapTextureArray = new Texture2DArray(mntSideSize, mntSideSize, textureArraySize, TextureFormat.R16, false);
            heightmapTextureArray.filterMode = FilterMode.Point;
            heightmapTextureArray.wrapMode = TextureWrapMode.Clamp;

            heightmapTextureArrayDirty = new Texture2DArray(mntSideSize, mntSideSize, textureArraySize,
                                                            TextureFormat.R16, false);
            heightmapTextureArrayDirty.filterMode = FilterMode.Point;
            heightmapTextureArrayDirty.wrapMode = TextureWrapMode.Clamp;

            writtenIndices = new List<int>();
            ident2texarrayMapper = new Dictionary<string, int>(textureArraySize);

            // Staging textures: worker bytes are copied into their raw buffers and uploaded before
            // GPU copies into a dirty slot, so each file's layout must match exactly.
            textureRGB = new Texture2D(ddsInfoAndData.width, ddsInfoAndData.height, ddsInfoAndData.format, true);
            textureRGB.filterMode = FilterMode.Trilinear;
            textureRGB.wrapMode = TextureWrapMode.Clamp;

            textureMNT = new Texture2D(mntSideSize, mntSideSize, TextureFormat.R16, false);
            // Only the live arrays receive the no-data tile in slot 0.
            for (int i = 0; i < dummyRGBTex.mipmapCount; i++)
            {
                Graphics.CopyTexture(dummyRGBTex, 0, i, rgbTextureArray, 0, i);
            }
            Graphics.CopyTexture(dummyRawHeightmapTex, 0, 0, heightmapTextureArray, 0, 0);
        }

        /// <summary>
        /// Coroutine that must finish, setting isReady, before PrepareRequests, which needs both
        /// the free slot queue and nodeStaticDataDict. If the summary file is missing, isReady is
        /// still set and no tiles are known.
        /// </summary>
        public IEnumerator BuildStaticData()
        {

            for (int i = 1; i < textureArraySize - 1; i++)
            {
                freeTexArrayIndices.Enqueue(i);
            }

            StringBuilder pathBuilderCommon = new StringBuilder("", 40);
            StringBuilder identStrBuilder = new StringBuilder();
            uint indexFilterMask = 3;

            int counter = 0;
            if (System.IO.File.Exists(minmaxfilepath))
            {
                using (System.IO.BinaryReader reader =
                    new System.IO.BinaryReader(System.IO.File.Open(minmaxfilepath,
                                                                    System.IO.FileMode.Open)))
                {
                    int byteRead = 0;
                    int byteLengthToRead = (int)reader.BaseStream.Length;
                    while (byteRead < byteLengthToRead)
                    {
                        counter++;
                        if (counter % 10000 == 0)
                        {
                            // Yields every 10000 records so parsing is spread over frames.
                            yield return null;
                        }

                        byteRead += 8;
                        // Each record is 8 little-endian bytes. The low 32 bits hold the flags and
                        // altitudes; the high 32 bits hold the depth and quadtree digits.
                        ulong chunk = reader.ReadUInt64();

                        uint firstFourBytes = (uint)(chunk & 0xffffffff);
                        uint firstFourBitWithoutAlts = firstFourBytes >> 28;

                        // The heightmap flag is set only when the top four bits equal 2 or 3; the
                        // RGB flag is set when they are odd. So 3 gives both, 2 heightmap only, 1
                        // RGB only, and 5 RGB only.
                        bool heightmapExistsOnDisk = (firstFourBitWithoutAlts >> 1) == 1;
                        bool rgbExistsOnDisk = (firstFourBitWithoutAlts & 1) == 1;
                        if (heightmapExistsOnDisk || rgbExistsOnDisk)
                        {
                            NodeStaticData data = new NodeStaticData();

                            uint secondFourBytes = (uint)(chunk >> 32);
                            // The top 8 bits give the depth. Each lower 2-bit group is one digit
                            // 0–3, with the lowest group becoming the last character. Example
                            // 0x02000009: depth 2, k=0 gives 1, k=1 gives (9 & 12) >> 2 = 2, so
                            // the ident is "21". Depth 0 gives an empty ident.
                            uint lodLevel = secondFourBytes >> 24;
                            identStrBuilder.Clear();
                            indexFilterMask = 3; //Reset
                            for (int k = 0; k < lodLevel; k++)
                            {
                                uint bits2val = (secondFourBytes & indexFilterMask) >> k * 2;
                                indexFilterMask = indexFilterMask << 2;

                                identStrBuilder.Insert(0, bits2val);
                            }

                            string ident = identStrBuilder.ToString();

                            // Two 14-bit fields: bits 14–27 hold the minimum and bits 0–13 the
                            // maximum, each stored plus 1000. The range is therefore -1000 to
                            // 15383; a raw 1250 becomes 250.
                            int shortMin = (int)(firstFourBytes >> 14) & 0x3FFF;
                            int shortMax = (int)(firstFourBytes) & 0x3FFF;
                            const int altShiftCorrection = 1000;

                            data.minAltitude = shortMin - altShiftCorrection;
                            data.maxAltitude = shortMax - altShiftCorrection;


                            pathBuilderCommon.Clear();
                            // Each digit becomes a directory level: ident "21" gives "\2\1", so
                            // the files are rgbRoot\2\1.dds and mntRoot\2\1.raw.
                            for (int k = 0; k < ident.Length; k++)
                            {
                                pathBuilderCommon.Append("\\").Append(ident[k]);
                            }

                            string pathTileCommon = pathBuilderCommon.ToString();

                            data.rgbPath = rgbRootPath + pathTileCommon + ".dds";
                            data.hPath = mntRootPath + pathTileCommon + ".raw";
                            data.rgbExistsOnDisk = rgbExistsOnDisk;
                            data.heightmapExistsOnDisk = heightmapExistsOnDisk;
                            //The often goes together but there are cases with just RGB (PNOA)
                            if (!this.nodeStaticDataDict.ContainsKey(ident))
                            {
                                this.nodeStaticDataDict.Add(ident, data);
                            }
                        }
                    }
                }
            }
            isReady = true;
            yield return null;
        }

        /// <summary>
        /// Returns the existing slot. Otherwise it takes the next free slot, or 0 without consuming
        /// one when there is no RGB. If the queue is empty, the error is logged, the ident stays
        /// unmapped and the final lookup throws KeyNotFoundException.
        /// </summary>
        private int MapIdentToTexArrayIdx(string ident, bool hasRGBData = true)
        {
            if (!ident2texarrayMapper.ContainsKey(ident))
            {
                try
                {
                    int freeIndex = 0;
                    if (hasRGBData) freeIndex = this.freeTexArrayIndices.Dequeue();
                    this.ident2texarrayMapper.Add(ident, freeIndex);
                }
                catch (InvalidOperationException)
                {
                    Debug.LogError("freeTexArrayIndices is empty => need larger texArray");
                    Debug.LogError("===========");
                }
            }
            return this.ident2texarrayMapper[ident];
        }

        private void UnmapIdentToTexArrayIdx(string ident)
        {
            if (this.ident2texarrayMapper.ContainsKey(ident))
            {
                // Slot 0 is shared by all RGB-less tiles, so it is never returned to the queue.
                if (this.ident2texarrayMapper[ident] != 0)
                    this.freeTexArrayIndices.Enqueue(this.ident2texarrayMapper[ident]);
                this.ident2texarrayMapper.Remove(ident);
            }
        }

        /// <summary>
        /// Maps each unmapped ident to a slot, starts its elevation entry at the no-data heightmap,
        /// and lists those with static data in requestedNodes. Idents already mapped are neither
        /// remapped nor reloaded. It fails early when more nodes are asked for than the 510 slots.
        /// </summary>
        public WorldModuleState PrepareRequests(List<string> nodes)
        {
            this.addedNodes = 0;
            this.requestedNodes.Clear();
            if (cacheSize < nodes.Count)
            {
                Debug.LogError("Cache size is too small");
                return WorldModuleState.CacheSizeError;
            }


            for (int i = 0; i < nodes.Count; i++)
            {
                string ident = nodes[i];
                if (!this.ident2texarrayMapper.ContainsKey(ident))
                {
                    //Read by disk but need free texture for writing rawdata at least to the heightmap
                    while (this.freeTexArrayIndices.Count <= 0)
                    {
                        // Evicts the oldest mapped idents that are not in nodes; wanted ones go
                        // back to the tail. Evicting an ident mapped to 0 frees no slot, so the
                        // loop continues.
                        string id = idCachedQueue.Dequeue();

                        if (!nodes.Contains(id))
                        {
                            this.nodeStreamedElevationDataDict.Remove(id);
                            this.UnmapIdentToTexArrayIdx(id);
                        }
                        else
                        {
                            idCachedQueue.Enqueue(id);
                        }
                    }
                    // Tiles without RGB get slot 0, so their heightmap is also written only to
                    // that shared slot.
                    bool hasRGBDataOnDisk = (this.nodeStaticDataDict.ContainsKey(ident))
                                            && this.nodeStaticDataDict[ident].rgbExistsOnDisk;
                    int texTabIdx = this.MapIdentToTexArrayIdx(ident, hasRGBDataOnDisk);
                    idCachedQueue.Enqueue(ident);
                    // Eviction removes the mapping and this entry together, so an unmapped ident
                    // never has an entry here and Add cannot collide.
                    this.nodeStreamedElevationDataDict.Add(ident, this.dummyRawHeightmapBytes);

                    if (this.nodeStaticDataDict.ContainsKey(ident))
                    {
                        this.requestedNodes.Add(ident);
                    }

                    this.addedNodes++;
                }
            }

            return WorldModuleState.ReadyToRequest;
        }


        /// <summary>
        /// Runs on a thread pool worker. It skips the 128-byte DDS preamble (4-byte magic plus
        /// 124-byte header) and keeps all mip data. The counter rises only after the bytes are
        /// stored, so a full count implies the entries exist. If reading throws, the count stays
        /// short and WaitForRequestedData keeps waiting.
        /// </summary>
        private void LoadRGBBytesFromFile(System.Object identTile)
        {
            //Add bytes for rgb
            string ident = identTile as string;
            string rgbPath = nodeStaticDataDict[ident].rgbPath;
            if (rgbPath != "")
            {
                using (FileStream fs = new FileStream(rgbPath, FileMode.Open))
                {
                    fs.Position = 128;
                    using (var reader = new BinaryReader(fs))
                    {
                        this.rgbRequestsSyncDict.Add(ident, reader.ReadBytes((int)fs.Length - 128));
                    }
                }
            }

            lock (counterSyncLock)
            {
                this.threadCounter++;
            }
        }
        /// <summary>
        /// Worker for the heightmap: it stores the whole raw file, then counts one completion.
        /// </summary>
        private void LoadMNTBytesFromFile(System.Object identTile)
        {
            string ident = identTile as string;
            //Add bytes for heightmap
            string mntPath = nodeStaticDataDict[ident].hPath;
            if (mntPath != "")
            {
                this.hRequestsSyncDict.Add(ident,
                                        System.IO.File.ReadAllBytes(mntPath));
            }
            lock (counterSyncLock)
            {
                this.threadCounter++;
            }
        }

        /// <summary>
        /// Queues one work item per data kind on disk; LaunchThreads counts the absent kinds
        /// itself.
        /// </summary>
        private void TryAddByteLoaderThread(string ident)
        {
            if (this.nodeStaticDataDict[ident].heightmapExistsOnDisk)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.LoadMNTBytesFromFile), ident);
            }
            if (this.nodeStaticDataDict[ident].rgbExistsOnDisk)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.LoadRGBBytesFromFile), ident);
            }

        }

        public WorldModuleState PrepareThreads()
        {
            lastThreadIdxLaunched = 0;
            threadCounter = 0;
            return WorldModuleState.ThreadsReady;
        }

        /// <summary>
        /// Queues loads for all requested nodes at once. Missing kinds are counted immediately and
        /// each queued load adds one when it completes. For example, a heightmap-only node adds 1
        /// here for RGB and 1 when its worker finishes. The lock is needed because workers for
        /// earlier nodes may already be incrementing.
        /// </summary>
        public WorldModuleState LaunchThreads(int nbOfThreadsToProcess = 1)
        {
            threadCounter = 0;
            for (int i = 0; i < requestedNodes.Count; i++)
            {
                string ident = requestedNodes[i];
                if (this.nodeStaticDataDict.ContainsKey(ident))
                {
                    lock (counterSyncLock)
                    {
                        if (!this.nodeStaticDataDict[ident].heightmapExistsOnDisk)
                        {
                            threadCounter++;
                        }
                        if (!this.nodeStaticDataDict[ident].rgbExistsOnDisk)
                        {
                            threadCounter++;
                        }
                    }
                    this.TryAddByteLoaderThread(ident);
                }
                else
                {
                    lock (counterSyncLock)
                    {
                        threadCounter += 2;
                    }
                }
                lastThreadIdxLaunched = i + 1;
            }
            return WorldModuleState.ThreadsLaunched;
        }
        /// <summary>
        /// Poll until the counter equals twice the number of requested nodes, meaning every load
        /// has finished; then resets lastProcessedNodeIdx.
        /// </summary>
        public WorldModuleState WaitForRequestedData()
        {
            if (threadCounter != requestedNodes.Count * 2)
            {
                return WorldModuleState.WaitingForRequestedData;
            }
            else
            {
                lastProcessedNodeIdx = 0;
                return WorldModuleState.RequestedDataRetrieved;
            }
        }
        /// <summary>
        /// Main-thread upload of at most n nodes from the front of requestedNodes. Each node goes
        /// through a staging texture into its dirty slot and is then removed from the list. Example
        /// with 25 nodes and n=20: the first call returns RequestedDataRetrieved, the second
        /// processes 5 and returns TexturesReady.
        /// </summary>
        public WorldModuleState MakeTexturesFromRetrievedData(int nbOfNodesToProcess = 1)
        {
            nbOfNodesToProcess = Mathf.Min(nbOfNodesToProcess, this.requestedNodes.Count);

            for (int i = 0; i < nbOfNodesToProcess; i++)
            {
                string ident = requestedNodes[i];
                if (this.nodeStaticDataDict.ContainsKey(ident))
                {
                    writtenIndices.Add(this.ident2texarrayMapper[ident]);
                    if (this.nodeStaticDataDict[ident].rgbExistsOnDisk)
                    {
                        //Fill TextureBuffers
                        NativeArray<byte> bufferRGB = this.textureRGB.GetRawTextureData<byte>();
                        // CopyFrom needs equal lengths, so the DDS data after the preamble must
                        // match textureRGB's raw size including mips. Removing the entry
                        // afterwards releases the bytes.
                        bufferRGB.CopyFrom(this.rgbRequestsSyncDict[ident]);
                        this.textureRGB.Apply();
                        for (int j = 0; j < this.textureRGB.mipmapCount; j++)
                        {
                            Graphics.CopyTexture(this.textureRGB, 0, j, this.rgbTextureArrayDirty, this.ident2texarrayMapper[ident], j);
                        }

                        // Counts RGB uploads only.
                        lastProcessedNodeIdx++;
                        this.rgbRequestsSyncDict.Remove(ident);
                    }

                    if (this.nodeStaticDataDict[ident].heightmapExistsOnDisk)
                    {
                        // Keeps the real elevation bytes for CPU-side use, replacing the no-data
                        // bytes set in PrepareRequests.
                        this.nodeStreamedElevationDataDict[ident] = this.hRequestsSyncDict[ident];

                        this.textureMNT.GetRawTextureData<byte>().CopyFrom(this.nodeStreamedElevationDataDict[ident]);
                        this.textureMNT.Apply();
                        Graphics.CopyTexture(this.textureMNT, 0, 0, this.heightmapTextureArrayDirty, this.ident2texarrayMapper[ident], 0);

                        this.hRequestsSyncDict.Remove(ident);
                    }
                    else
                    {
                        // With no heightmap file, the no-data heightmap is written so the slot
                        // does not keep a previous occupant's heights.
                        Graphics.CopyTexture(this.dummyRawHeightmapTex, 0, 0,
                                             this.heightmapTextureArrayDirty, this.ident2texarrayMapper[ident], 0);
                    }
                }
            }

            requestedNodes.RemoveRange(0, nbOfNodesToProcess);

            if (requestedNodes.Count == 0)
            {
                return WorldModuleState.TexturesReady;
            }
            else
            {
                return WorldModuleState.RequestedDataRetrieved;
            }
        }

        /// <summary>
        /// Copies every RGB mip and the heightmap for each written slot from the dirty arrays to
        /// the live ones, then clears the list. Slot 0 is skipped, so the no-data tile in the live
        /// arrays is never overwritten.
        /// </summary>
        public void UpdateTextureArray()
        {
            for (int i = 0; i < writtenIndices.Count; i++)
            {
                if (writtenIndices[i] != 0)
                {
                    for (int j = 0; j < this.textureRGB.mipmapCount; j++)
                    {
                        Graphics.CopyTexture(this.rgbTextureArrayDirty, writtenIndices[i], j,
                                            this.rgbTextureArray, writtenIndices[i], j);
                    }
                    Graphics.CopyTexture(this.heightmapTextureArrayDirty, writtenIndices[i], 0,
                                        this.heightmapTextureArray, writtenIndices[i], 0);
                }
            }
            writtenIndices.Clear();
        }
    }

    /// <summary>
    /// Tile name with a two-element uv array [u, v]. Each constructor call allocates a new array,
    /// but copies of the struct share it, and a default value has a null uv.
    /// </summary>
    public struct TileNameAndUV
    {
        public string name;
        public float[] uv;
        public TileNameAndUV(string n, float u, float v)
        {
            name = n;
            uv = new float[2];
            uv[0] = u;
            uv[1] = v;
        }
    }

    /// <summary>
    /// A tile plus a segment; ToString gives "name in [ start; end ]" and needs a non-null
    /// tileGameObject.
    /// </summary>
    public struct RaymarchingStruct
    {
        public GameObject tileGameObject;
        public Vector3 start;
        public Vector3 end;

        public RaymarchingStruct(GameObject tileGameObj, Vector3 startPoint, Vector3 endPoint)
        {
            tileGameObject = tileGameObj;
            start = startPoint;
            end = endPoint;
        }

        public override string ToString()
        {
            return this.tileGameObject.name + " in [ " + this.start.ToString()
                    + "; " + this.end.ToString() + " ]";

        }
    }

    /// <summary>
    /// A tile plus a point on it; ToString gives "name @ point" and needs a non-null
    /// tileGameObject.
    /// </summary>
    public struct RaymarchingResultStruct
    {
        public GameObject tileGameObject;
        public Vector3 point;

        public RaymarchingResultStruct(GameObject tileGameObj, Vector3 p)
        {
            tileGameObject = tileGameObj;
            point = p;
        }

        public override string ToString()
        {
            return this.tileGameObject.name + " @ " + this.point.ToString();
        }
    }
}
