/*
 * Stands in for the terrain world with a flat ground plane at height zero. Every altitude query
 * returns zero and every projection puts y at zero. GPS and world positions convert by subtracting
 * the configured offset and multiplying by 1/128, and the reverse is applied on the way back.
 * Setup must run before SetMode, since it creates the plane and the quadtree that the other
 * members use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements the world and coordinate interfaces with fixed or empty results, so callers can run
/// without real terrain tiles.
/// </summary>
public class WorldManager_Test : MonoBehaviour, IWorldManager, ICoordinatesSystem
    {
        /// <summary>
        /// Null until Setup creates it; SetMode dereferences it.
        /// </summary>
        private GameObject mPlane;

        public float noAltitudeValue
        {
            get
            {
                return 0f;
            }
        }

        public float Scale
        {
            get
            {
                return 1f / 128f;
            }
        }

        public QuadTree Qt { get; set; }
        /// <summary>
        /// Assignments are ignored. Each read fetches ConfigurationManager.TabCoord again, so the
        /// offset follows the configuration rather than any stored value.
        /// </summary>
        public Vector2 Offset 
        { 
            get
            {
                return ConfigurationManager.TabCoord.ToVector2();
            }
            set {}
        }

        private Texture2D refTexture;

        public bool IsReady()
        {
            return true;
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        public void ForceUpdateTile()
        {
        }

        public float GetAltitudeFromGround(Vector3 pos)
        {
            return 0.0f;
        }

        /// <summary>
        /// The loop only writes zeros that a new float array already holds, so the result is all
        /// zeros with the same length as the input.
        /// </summary>
        public float[] GetAltitudeFromGround(Vector3[] pos)
        {
            float[] r = new float[pos.Length];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = 0f;
            }
            return r;
        }

        public float GetTerrainAltitudeUnder(Vector3 pos)
        {
            return 0f;
        }

        public float[] GetTerrainAltitudeUnder(Vector3[] pos)
        {
            float[] r = new float[pos.Length];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = this.GetTerrainAltitudeUnder(pos[i]);
            }
            return r;
        }

        public Vector3 VerticalProjectPositionsOnTerrain(Vector3 pos)
        {
            // Projecting onto flat ground keeps x and z and sets height to zero, consistent with
            // the altitude queries.
            pos.y = 0f;
            return pos;
        }

        public Vector3[] VerticalProjectPositionsOnTerrain(Vector3[] pos)
        {
            Vector3[] r = new Vector3[pos.Length];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = this.VerticalProjectPositionsOnTerrain(pos[i]);
            }
            return r;
        }

        public Vector3 GPSToWorld(GPSCoords pGPSCoord)
        {
            // Longitude maps to x, altitude to y and latitude to z; the offset is subtracted
            // before scaling. For example, with a zero offset, longitude 1280 becomes x = 10.
            Vector3 temp = new Vector3(pGPSCoord.longitude, pGPSCoord.altitude, pGPSCoord.latitude);
            temp.x -= Offset.x;
            temp.z -= Offset.y;
            temp *= this.Scale;
            return temp;
        }

        public Vector3[] GPSToWorld(GPSCoords[] pGPSCoord)
        {
            Vector3[] res = new Vector3[pGPSCoord.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = this.GPSToWorld(pGPSCoord[i]);
            }
            return res;
        }

        public GPSCoords WorldToGPS(Vector3 worldPosition)
        {
            // Inverts GPSToWorld: divide by the scale, then add the offset back. The height is
            // then forced to zero, so altitude is not recovered.
            worldPosition /= this.Scale;
            worldPosition.x += Offset.x;
            worldPosition.z += Offset.y;
            worldPosition.y = 0;
            return new GPSCoords(worldPosition.x, worldPosition.y, worldPosition.z);
        }

        public GPSCoords[] WorldToGPS(Vector3[] worldPositions)
        {
            GPSCoords[] res = new GPSCoords[worldPositions.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = this.WorldToGPS(worldPositions[i]);
            }
            return res;
        }

        public bool RaycastOnTerrain(Ray pRay, out Vector3 collisionPoint)
        {
            // Ground is the horizontal plane through the origin. Rays parallel to it or pointing
            // away from it report no hit, and collisionPoint stays at the origin.
            Plane p = new Plane(Vector3.up, Vector3.zero);
            float dist = 0;

            bool intersect = p.Raycast(pRay, out dist);
            collisionPoint = Vector3.zero;
            if (intersect)
            {
                collisionPoint = pRay.origin + pRay.direction.normalized * dist;
            }
            return intersect;
        }

        public void SetMode(int pMode)
        {
            switch (pMode)
            {
                case 0:
                    mPlane.SetActive(true);
                    break;
                case 1:
                    mPlane.SetActive(false);
                    break;
                case 2:
                    mPlane.GetComponent<Renderer>().material.color = Color.white;
                    break;
                case 3:
                    mPlane.GetComponent<Renderer>().material.color = Color.red;
                    break;
            }
        }


        public void Setup(Style pStyle)
        {
            // The primitive plane comes with a mesh collider. DestroyImmediate removes it at once,
            // so the following GetComponent<Collider> calls find the new BoxCollider instead.
            mPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
            DestroyImmediate(mPlane.GetComponent<Collider>());

            mPlane.AddComponent<BoxCollider>();
            mPlane.GetComponent<Collider>().enabled = false;
            mPlane.GetComponent<Collider>().enabled = true;

            mPlane.transform.position = Vector3.zero;

            // The primitive plane is 10 units wide, so this scale makes it 25000 units across,
            // centred on the origin and parented to this object.
            mPlane.transform.localScale = Vector3.one * 2500;
            mPlane.transform.SetParent(this.transform);

            mPlane.GetComponent<Renderer>().material = Resources.Load<Material>("Tests/worldTest");

            Bounds b = new Bounds(Vector3.zero, new Vector3(5000f, 1f, 5000f));
            // The quadtree covers a 5000 by 5000 box around the origin and is exposed through Qt.
            Qt = new QuadTree(b, 12, 1000);

            StartCoroutine(hack());
        }

        /// <summary>
        /// Disables the box collider one frame after Setup and re-enables it on the next frame,
        /// after the same toggle Setup already did in its own frame.
        /// </summary>
        IEnumerator hack()
        {
            yield return null;
            mPlane.GetComponent<Collider>().enabled = false;
            yield return null;
            mPlane.GetComponent<Collider>().enabled = true;
        }

        public void RegisterForActiveTilesNotification(INodeUpdateListener listener)
        {
        }

        public List<string> GetActiveTiles()
        {
            return new List<string>();
        }

        public void RefreshZoneBuffer(int[] pHeaderBuffer, float[] pDataBuffer)
        {

        }

        public bool RaycastOnTerrain(Ray ray, out UnityEngine.Vector3 collisionPoint, out GameObject tile)
        {
            // No tiles exist here, so tile is always null and the result is that of the plane
            // raycast.
            tile = null;
            if (this.RaycastOnTerrain(ray, out collisionPoint))
                return true;

            return false;
        }

        public void SetNoDataTile(Texture2D nodata = null)
        {
        }

        public void SetTree()
        {
        }

        public bool HasForest()
        {
            return false;
        }

        public void SetLimits(TerrainBoundaries? tBounds)
        {
        }
    }
