// Replacement for the FastObjImporter script that Unity projects carry: written from this project's
// caller (MediaManager.GetMesh). Reads a Wavefront OBJ file (v, vt, vn, f) into a UnityEngine.Mesh.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class FastObjImporter
{
    private static FastObjImporter mInstance;

    public static FastObjImporter Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new FastObjImporter();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Builds a mesh from an OBJ file: one mesh vertex per distinct v/vt/vn corner,
    /// faces of more than three corners split in triangles (a quad in two).
    /// </summary>
    public Mesh ImportFile(string pPath)
    {
        List<Vector3> lPositions = new List<Vector3>();
        List<Vector2> lUVs = new List<Vector2>();
        List<Vector3> lNormals = new List<Vector3>();

        List<Vector3> lVertices = new List<Vector3>();
        List<Vector2> lMeshUVs = new List<Vector2>();
        List<Vector3> lMeshNormals = new List<Vector3>();
        List<int> lTriangles = new List<int>();
        Dictionary<string, int> lCorners = new Dictionary<string, int>();

        foreach (string lLine in File.ReadLines(pPath))
        {
            string[] lParts = lLine.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            if (lParts.Length == 0)
            {
                continue;
            }
            switch (lParts[0])
            {
                case "v":
                    lPositions.Add(new Vector3(ParseFloat(lParts[1]), ParseFloat(lParts[2]), ParseFloat(lParts[3])));
                    break;
                case "vt":
                    lUVs.Add(new Vector2(ParseFloat(lParts[1]), ParseFloat(lParts[2])));
                    break;
                case "vn":
                    lNormals.Add(new Vector3(ParseFloat(lParts[1]), ParseFloat(lParts[2]), ParseFloat(lParts[3])));
                    break;
                case "f":
                    int[] lFace = new int[lParts.Length - 1];
                    for (int i = 0; i < lFace.Length; i++)
                    {
                        string lCorner = lParts[i + 1];
                        if (!lCorners.TryGetValue(lCorner, out lFace[i]))
                        {
                            // v, v/vt, v//vn or v/vt/vn; indices from 1, negative ones count from the end
                            string[] lIdx = lCorner.Split('/');
                            lVertices.Add(lPositions[Index(lIdx[0], lPositions.Count)]);
                            lMeshUVs.Add(lIdx.Length > 1 && lIdx[1] != "" ? lUVs[Index(lIdx[1], lUVs.Count)] : Vector2.zero);
                            lMeshNormals.Add(lIdx.Length > 2 && lIdx[2] != "" ? lNormals[Index(lIdx[2], lNormals.Count)] : Vector3.zero);
                            lFace[i] = lVertices.Count - 1;
                            lCorners.Add(lCorner, lFace[i]);
                        }
                    }
                    for (int i = 1; i + 1 < lFace.Length; i++)
                    {
                        lTriangles.Add(lFace[0]);
                        lTriangles.Add(lFace[i]);
                        lTriangles.Add(lFace[i + 1]);
                    }
                    break;
            }
        }

        Mesh lMesh = new Mesh();
        lMesh.vertices = lVertices.ToArray();
        lMesh.uv = lMeshUVs.ToArray();
        lMesh.triangles = lTriangles.ToArray();
        if (lNormals.Count > 0)
        {
            lMesh.normals = lMeshNormals.ToArray();
        }
        else
        {
            lMesh.RecalculateNormals();
        }
        lMesh.RecalculateBounds();
        return lMesh;
    }

    private static float ParseFloat(string pText)
    {
        return float.Parse(pText, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private static int Index(string pText, int pCount)
    {
        int lIndex = int.Parse(pText, CultureInfo.InvariantCulture);
        return lIndex < 0 ? pCount + lIndex : lIndex - 1;
    }
}
