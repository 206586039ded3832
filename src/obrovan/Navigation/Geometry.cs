using System.Collections.Generic;
using UnityEngine;

public static class Geometry
    {

        //--------------------------------------------------- MATH -----------------------------------------------

        /// <summary>
        /// Computes the intersection of a ray with a plane A ray is defined by one of its points and a unit direction vector.
        /// The plane is defined by one of its points and its normal.
        /// Returns null if the ray doesn't intersect.
        /// </summary>
        /// <param name="planePoint">   A 3D point of the plane</param>
        /// <param name="planeNormal">  Normal of the plane</param>
        /// <param name="rayOrigin">    A 3D point of the ray</param>
        /// <param name="rayDirection"> Direction of the ray</param>
        /// <returns>Intersection point</returns>
        public static Vector3? GetRayPlaneIntersectionPoint(Vector3 planePoint, Vector3 planeNormal, Vector3 rayOrigin, Vector3 rayDirection)
        {
            // Normalized so that t is a distance along the ray.
            rayDirection = rayDirection.normalized;

            // This is an exact zero test, so near-parallel rays pass it and yield a very large t.
            if (Vector3.Dot(planeNormal, rayDirection) == 0f)
            {
                return null;
            }

            float t = (Vector3.Dot(planeNormal, planePoint) - Vector3.Dot(planeNormal, rayOrigin)) / Vector3.Dot(planeNormal, rayDirection);

            // A negative t means the plane lies behind the ray origin.
            if (t < 0f)
            {
                return null;
            }

            return rayOrigin + (rayDirection * t);
        }


        /// <summary>
        /// Strict bounds on x (l..r) and z (b..t): a point on an edge counts as outside. y is
        /// ignored.
        /// </summary>
        public static bool InsideAABB(Vector3 p, float l, float r, float t, float b)
        {
            return (p.x > l && p.x < r)
                && (p.z > b && p.z < t);
        }

        /// <summary>
        /// Checks whether the IJ segment and the AB segment intersect.
        /// WARNING : All Y should be equal to 0 as we're operating only on Z and X. Misc values of Y should lead to unknown result.
        /// </summary>
        /// <param name="I">IJ first point</param>
        /// <param name="J">IJ second point</param>
        /// <param name="A">AB first point</param>
        /// <param name="B">AB second point</param>
        /// <returns> True if there is an intersection false overwise.</returns>
        public static bool Intersects(Vector3 I, Vector3 J, Vector3 A, Vector3 B)
        {
            Vector3 u = J - I;
            Vector3 v = B - A;
            Vector3 wI = I - A;
            Vector3 wJ = J - A;
            Vector3 wI2 = I - B;
            Vector3 up = new Vector3(0, 1, 0);

            //check for result==0
            Vector3 uxwI = Vector3.Cross(u.normalized, (-wI).normalized);

            if (uxwI.magnitude == 0)
            {
                v = (B - (A + new Vector3(0, 0, 0.001f)));
                wI = (I - (A + new Vector3(0, 0, 0.001f)));
                wJ = (J - (A + new Vector3(0, 0, 0.001f)));
            }
            Vector3 uxwI2 = Vector3.Cross(u.normalized, (-wI2).normalized);

            // Same handling when B lies on the line IJ: B is shifted instead.
            if (uxwI2.magnitude == 0)
            {
                v = (B + new Vector3(0, 0, 0.001f) - A);
                wI2 = (I - (B + new Vector3(0, 0, 0.001f)));
            }

            bool result2 = Vector3.Dot(Vector3.Cross(u, -wI), up) * Vector3.Dot(Vector3.Cross(u, -wI2), up) <= 0;
            bool result1 = Vector3.Dot(Vector3.Cross(v, wI), up) * Vector3.Dot(Vector3.Cross(v, wJ), up) <= 0;


            return result1 && result2;
        }

        /**
         * Test if P is between A and B
         * If A->B segment is not on a vertical line, the function assumes it's is an exclusif intersection and tests if p.x is equal or below the line's maximum X value
         * else p.z is checked as the line is vertical.
         **/
        public static bool HorizRightIntersects(Vector3 p, Vector3 a, Vector3 b, bool debug = false)
        {
            float minabz = Mathf.Min(a.z, b.z); //min abcisse of the AABB
            float maxabz = Mathf.Max(a.z, b.z); //max abcisse

            // The z range is half-open, with min excluded and max included. A ray through a vertex
            // shared by two edges is then counted once, and horizontal edges never match.
            if (((minabz < p.z) && (maxabz >= p.z)))
            {
                float minabx = Mathf.Min(a.x, b.x); //axis is inversed
                float maxabx = Mathf.Max(a.x, b.x); //=> max of X axis is min1(x) and max is max(x)
                if (minabx > p.x)
                {
                    if (debug)
                    {
                        Debug.LogError("minabx > p.x : " + minabx + " > " + p.x);
                    }
                    return true;
                }
                else if (maxabx <= p.x)
                {
                    if (debug)
                    {
                        Debug.LogError("maxabx <= p.x : " + maxabx + " <= " + p.x);
                    }
                    return false;
                }
                else
                {
                    if (debug)
                    {
                        Debug.LogError("!(maxabx <= p.x) : !(" + maxabx + " <= " + p.x+")");
                    }

                    if (a.z > b.z)
                    {
                        //need to inverse a/b
                        if (debug)
                        {
                            Debug.LogError("a / b inversion");
                        }
                        Vector3 v = a;
                        a = b;
                        b = v;
                    }

                    // With a below b in z, a positive y of the cross product means the edge
                    // crosses p's z row strictly to the right of p.
                    return ((Vector3.Dot(Vector3.Cross((p - a), (b - a)), new Vector3(0, 1, 0))) > 0f);
                }
            }
            else
            {
                if (debug)
                {
                    Debug.LogError("(minabz < p.z) && (maxabz >= p.z) is false, minabz = " + minabz + ",  maxabz = " + maxabz + ", p.z = " + p.z);
                }
                return false;
            }
        }



        /// <summary>
        /// 2D Intersect Segment AB with Segment CD.
        /// </summary>
        /// <param name="A">Start AB</param>
        /// <param name="B">End AB</param>
        /// <param name="C">Start CD</param>
        /// <param name="D">End CD</param>
        /// <returns></returns>
        public static Vector3 GetIntersectionVector3(Vector3 A, Vector3 B, Vector3 C, Vector3 D)
        {
            Vector3 v0 = new Vector3(B.x - A.x, 0.0f, B.z - A.z);
            Vector3 v1 = new Vector3(D.x - C.x, 0.0f, D.z - C.z);

            float nang = 0;
            float dang = v0.x * v1.z - v0.z * v1.x;

            if (dang != 0)
                nang = (v0.x * A.z - v0.x * C.z - v0.z * A.x + v0.z * C.x) / dang;

            return C + nang * v1;
        }

        //-------------------------------------------------------------Simplification---------------------------------

        public static List<UnityEngine.Vector3> DouglasPeucker(List<UnityEngine.Vector3> points, int startIndex, int lastIndex, float epsilon)
        {

            float dmax = 0.0f;
            int index = startIndex;

            for (int i = index + 1; i < lastIndex; ++i)
            {
                float d = PointLineDistance(points[i], points[startIndex], points[lastIndex]);
                if (d > dmax)
                {
                    index = i;
                    dmax = d;
                }
            }

            if (dmax > epsilon)
            {
                List<UnityEngine.Vector3> result1 = DouglasPeucker(points, startIndex, index, epsilon);
                List<UnityEngine.Vector3> result2 = DouglasPeucker(points, index, lastIndex, epsilon);

                List<UnityEngine.Vector3> result = new List<UnityEngine.Vector3>();
                // result1's last point is skipped because it is the same as result2's first, the
                // split index.
                for (int j = 0; j < result1.Count - 1; j++)
                {
                    result.Add(result1[j]);
                }
                for (int j = 0; j < result2.Count; j++)
                {
                    result.Add(result2[j]);
                }
                return result;
            }
            else
            {
                return new List<Vector3>(new Vector3[] { points[startIndex], points[lastIndex] });
            }
        }

        /// <summary>
        /// Keeps the first and last points. Each pass then adds the farthest point from every kept
        /// span until maxPtsNb is reached. For example, 10 points capped at 4: pass 1 adds one
        /// point to span 0..9, and pass 2 adds one point to the first span and stops. When no
        /// reduction is needed, the input list itself is returned.
        /// </summary>
        public static List<Vector3> DouglasPeuckerMaxCnt_old(List<Vector3> points, int maxPtsNb)
        {
            if (points.Count > maxPtsNb)
            {
                List<int> kepts = new List<int>(new int[] { 0, points.Count - 1 });
                List<int> incks = new List<int>();

                uint counter = 2;

                while (counter < maxPtsNb)
                {
                    for (int i = 0; i < kepts.Count - 1; i++)
                    {
                        int k = GetMaxSqrDistancePointIdxOpt(points, kepts[i], kepts[i + 1]);

                        if (k != -1)
                        {
                            incks.Add(k);
                            counter += 1;
                        }

                        if (counter >= maxPtsNb)
                            break;
                    }

                    kepts.AddRange(incks);
                    kepts.Sort();
                    incks.Clear();
                }

                List<Vector3> rr = new List<Vector3>(kepts.Count);
                for (int i = 0; i < kepts.Count; i++)
                {
                    rr.Add(points[kepts[i]]);
                }

                return rr;
            }
            else
            {
                return points;
            }
        }

        /// <summary>
        /// XZ distance to the infinite line through start and end, not to the segment. Coincident
        /// endpoints fall back to point-to-point distance.
        /// </summary>
        public static float PointLineDistance(Vector3 point, Vector3 start, Vector3 end)
        {
            if (start == end)
            {
                return Mathf.Sqrt(Mathf.Pow(point.x - start.x, 2) + Mathf.Pow(point.z - start.z, 2));
            }

            float normalLenght = Mathf.Abs((end.x - start.x) * (start.z - point.z) - (start.x - point.x) * (end.z - start.z));
            float distance = Mathf.Sqrt((end.x - start.x) * (end.x - start.x) + (end.z - start.z) * (end.z - start.z));

            return normalLenght / distance;
        }

        /// <summary>
        /// Returns -1 when the span has no interior points. The value compared is the unnormalized
        /// cross product, which ranks correctly only within one span. Because of &gt;=, ties pick
        /// the later index.
        /// </summary>
        public static int GetMaxSqrDistancePointIdxOpt(List<Vector3> points, int startIndex, int endIndex)
        {
            if (endIndex - startIndex <= 1)
            {
                return -1;
            }

            Vector3 start = points[startIndex];
            Vector3 end = points[endIndex];

            float xEnd_xStart = end.x - start.x;

            float yEnd_yStart = end.z - start.z;

            float maxSqrDist = 0f;
            int res = -1;

            for (int i = startIndex + 1; i < endIndex; i++)
            {
                float dist;

                if ((start.x == end.x) && (start.z == end.z))
                {
                    Vector2 v2 = new Vector2(points[i].x - start.x, points[i].z - start.z);

                    dist = Vector2.Dot(v2, v2);
                }
                else
                {
                    dist = Mathf.Abs(xEnd_xStart * (start.z - points[i].z) - (start.x - points[i].x) * yEnd_yStart);
                }

                if (dist >= maxSqrDist)
                {
                    res = i;
                    maxSqrDist = dist;
                }
            }

            return res;
        }

        public static Vector3[] GetCentroidAndMaxRadius(List<Vector3> pts)
        {
            return GetCentroidAndMaxRadius(pts.ToArray());
        }

        /// <summary>
        /// The centre is the middle of the bounding box, not the mean of the points. The radius is
        /// half the box diagonal, repeated on all three axes. For example, (0,0,0) and (2,2,2) give
        /// (1,1,1) and √3. An empty array gives a zero centre and an infinite radius.
        /// </summary>
        public static Vector3[] GetCentroidAndMaxRadius(Vector3[] pts)
        {
            Vector3 centroid = Vector3.zero;

            float vMinX = float.MaxValue;
            float vMaxX = float.MinValue;

            float vMinY = float.MaxValue;
            float vMaxY = float.MinValue;

            float vMinZ = float.MaxValue;
            float vMaxZ = float.MinValue;

            for (int i = 0; i < pts.Length; i++)
            {
                vMinX = Mathf.Min(vMinX, pts[i].x);
                vMaxX = Mathf.Max(vMaxX, pts[i].x);

                vMinY = Mathf.Min(vMinY, pts[i].y);
                vMaxY = Mathf.Max(vMaxY, pts[i].y);

                vMinZ = Mathf.Min(vMinZ, pts[i].z);
                vMaxZ = Mathf.Max(vMaxZ, pts[i].z);
            }

            centroid = new Vector3((vMinX + vMaxX) * 0.5f, (vMinY + vMaxY) * 0.5f, (vMinZ + vMaxZ) * 0.5f);
            Vector3 extends = new Vector3();

            float centroidToMax = (new Vector3(vMaxX, vMaxY, vMaxZ) - centroid).magnitude;
            extends = Vector3.one * centroidToMax;


            return new Vector3[] { centroid, extends };
        }
    }

    /// <summary>
    /// Compares x only, so points with equal x compare equal whatever their z.
    /// </summary>
    public class Vector3MinXComparer : IComparer<Vector3>
    {
        public int Compare(Vector3 v0, Vector3 v1)
        {
            return v0.x.CompareTo(v1.x);
        }
    }
    public class Vector3MinZComparer : IComparer<Vector3>
    {
        public int Compare(Vector3 v0, Vector3 v1)
        {
            return v0.z.CompareTo(v1.z);
        }
    }
