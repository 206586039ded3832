/*
 * Maps a quad-tree node ident to that node's bounding box inside a root box, and gives the squared
 * distance from a point to that box. In an ident, the first character stands for the root and each
 * later digit picks one quadrant. A child's ident is its parent's ident with one digit added, and
 * a node's level is its ident length. SqrDistance_deprec caches distances for one query point at a
 * time.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Generic quad-tree based on an ident (ex: 01011011013212012030123)
/// </summary>
public class QuadTree
{
    #region attributes

    private Bounds rootAABB;

    /// <summary>
    /// Squared distances keyed by ident, valid only for cachedPoint. cachedIdents keeps insertion
    /// order, so the oldest entry is evicted first once maxCacheCount is reached.
    /// </summary>
    private Dictionary<string, float> cache;

    private Queue<string> cachedIdents;

    private Vector3 cachedPoint;

    private int maxCacheCount;

    /// <summary>
    /// Ident length at which IsLeaf reports a leaf. A root ident has length 1, so a depth of 3 puts
    /// leaves two subdivisions below the root.
    /// </summary>
    private int depth;

    #endregion

    #region methods

    public QuadTree(Bounds bounds, int treeDepth, int maxCached = 1000)
    {
        rootAABB = bounds;
        cache = new Dictionary<string, float>(maxCached);
        cachedIdents = new Queue<string>(maxCached);
        maxCacheCount = maxCached;
        depth = treeDepth;
    }

    public string[] GetChildren(string ident)
    {
        return new string[] { ident + "0", ident + "1", ident + "2", ident + "3" };
    }

    public string GetChild(string ident, int i)
    {
        return ident + i.ToString();
    }

    public bool IsLeaf(string ident)
    {
        return ident.Length == depth;
    }

    public int GetLevel(string ident)
    {
        return ident.Length;
    }

    public float SqrDistance_deprec(string ident, Vector3 p)
    {
        // A different query point invalidates every cached distance, so the cache is emptied
        // rather than mixing results from two points.
        if (p != cachedPoint)
        {
            cache.Clear();
            cachedIdents.Clear();
            cachedPoint = p;
        }

        if (!cache.ContainsKey(ident))
        {
            if (cachedIdents.Count >= maxCacheCount)
            {
                cache.Remove(cachedIdents.Dequeue());
            }

            float sqrDistance = GetAABB(ident).SqrDistance(p);
            cachedIdents.Enqueue(ident);
            cache.Add(ident, sqrDistance);
        }

        return cache[ident];
    }

    public float SqrDistance(string ident, Vector3 p)
    {
        return GetAABB(ident).SqrDistance(p);
    }

    /// <summary>
    /// Get the AABB of a given node
    /// </summary>
    public Bounds GetAABB(string ident)
    {
        float rootSize = rootAABB.size.x;
        // A length-1 ident is the root at full size. With rootSize 8, the ident "02" gives 8 / 2^1
        // = 4.
        float size = rootSize / Mathf.Pow(2, ident.Length - 1);
        float translateX = rootAABB.center.x;
        float translateY = rootAABB.center.y;
        float translateZ = rootAABB.center.z;

        // The root character is skipped. For "02" at i = 1, half = 8 * 0.5^2 = 2, and digit '2'
        // moves the centre +2 in both x and z. Any character other than 0, 1 or 2 takes the last
        // branch.
        for (int i = 1; i < ident.Length; i++)
        {
            char iNode = ident[i];
            float half = rootSize * Mathf.Pow(0.5f, i + 1);

            if (iNode == '0')
            {
                translateX -= half;
                translateZ += half;
            }
            else if (iNode == '1')
            {
                translateX -= half;
                translateZ -= half;
            }
            else if (iNode == '2')
            {
                translateX += half;
                translateZ += half;
            }
            else
            {
                translateX += half;
                translateZ -= half;
            }
        }

        Vector3 center = new Vector3(translateX, translateY, translateZ);
        // The footprint is square and sized from the root's x extent only. Every node keeps the
        // root's full height and centre y.
        Vector3 realSize = new Vector3(size, rootAABB.size.y, size);
        return new Bounds(center, realSize);
    }

    #endregion
}
