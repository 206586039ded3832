// Part of the stand-in for the Unity engine (not Unity's code): shaders, materials, property blocks,
// compute buffers, meshes and renderers. Nothing is drawn: they keep what is set on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ComputeBufferType { Default }

    public sealed class Shader : Object
    {
        // The properties that the project's terrain shaders declare: those it sets on their materials by name.
        static readonly string[] sHeight = { "_MainTex", "_HTextures", "_NoDataTex", "_Limits" };
        static readonly string[] sSnow = { "_SnowGradientLength", "_SnowHeightThreshold", "_SnowDarkness" };
        static readonly string[] sForest = { "_Forest", "_TillingOffsetForest", "_Tree" };
        static readonly Dictionary<string, string[]> sDeclared = new Dictionary<string, string[]>
        {
            { "Unlit/height_legacy_65x65", sHeight },
            { "Unlit/height_snowy_65x65", sHeight },
            { "Unlit/height_67x67", sHeight },
            { "Unlit/height_snowy_67x67", sHeight.Concat(sSnow).ToArray() },
            { "Unlit/height_67x67_forest", sHeight.Concat(sForest).ToArray() },
            { "Unlit/height_snowy_67x67_forest", sHeight.Concat(sSnow).Concat(sForest).ToArray() },
        };
        internal string[] mProperties;

        // Every name is found: the stand-in has no shader files (the others declare no property it knows).
        public static Shader Find(string name)
        {
            string[] properties;
            // Unity's Shader.Find gives null for an unknown name, but this stub gives a shader
            // with no properties, so HasProperty is false for every name on it.
            return new Shader { name = name, mProperties = sDeclared.TryGetValue(name, out properties) ? properties : new string[0] };
        }
    }

    public class Material : Object
    {
        internal Dictionary<string, object> mValues = new Dictionary<string, object>();
        readonly Shader mShader;
        public Material(Shader shader) { name = ""; mShader = shader; }
        public Material(Material source) { name = source.name; mShader = source.mShader; mValues = new Dictionary<string, object>(source.mValues); }
        public bool enableInstancing { get; set; }
        /// <summary>
        /// This property is write-only in this stub, while Unity's color can also be read.
        /// </summary>
        public Color color { set { SetColor("_Color", value); } }
        // Like Unity: whether its shader declares the property.
        public bool HasProperty(string name) { return mShader.mProperties.Contains(name); }
        public void SetFloat(string name, float value) { mValues[name] = value; }
        public void SetVector(string name, Vector4 value) { mValues[name] = value; }
        public Vector4 GetVector(string name) { object v; return mValues.TryGetValue(name, out v) ? (Vector4)v : Vector4.zero; }
        public void SetColor(string name, Color value) { mValues[name] = value; }
        public void SetTexture(string name, Texture value) { mValues[name] = value; }
        public Texture GetTexture(string name) { object v; return mValues.TryGetValue(name, out v) ? (Texture)v : null; }
        public void SetBuffer(string name, ComputeBuffer value) { mValues[name] = value; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> mValues = new Dictionary<string, object>();
        public void Clear() { mValues.Clear(); }
        public void SetFloat(string name, float value) { mValues[name] = value; }
        public void SetInt(string name, int value) { mValues[name] = value; }
    }

    public sealed class ComputeBuffer
    {
        Array mData;
        /// <summary>
        /// This stub ignores count, stride and type, unlike Unity, which allocates a buffer of
        /// count elements of stride bytes; SetData here keeps a copy of any array, with no size
        /// check.
        /// </summary>
        public ComputeBuffer(int count, int stride, ComputeBufferType type) { }
        public void SetData(Array data) { mData = (Array)data.Clone(); }
        public void Release() { mData = null; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        /// <summary>
        /// Unity's bounds can also be set, and Unity recalculates it when triangles are assigned;
        /// here it changes only through RecalculateBounds.
        /// </summary>
        public Bounds bounds { get; private set; }

        public void RecalculateBounds()
        {
            Vector3 mn = Vector3.one * float.MaxValue, mx = Vector3.one * float.MinValue;
            foreach (Vector3 v in vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            bounds = vertices.Length == 0 ? new Bounds() : new Bounds((mn + mx) * 0.5f, mx - mn);
        }
        // Area-weighted face normals summed on each vertex.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], f = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
                for (int k = 0; k < 3; k++) n[triangles[i + k]] += f;
            }
            normals = Array.ConvertAll(n, v => v.normalized);
        }
    }

    public sealed class MeshFilter : Component { }

    public class Renderer : Component
    {
        Material mMaterial;
        [NoClone] bool mOwn;
        MaterialPropertyBlock mBlock = new MaterialPropertyBlock();

        // Like Unity: reading gives the renderer its own copy of a shared material.
        public Material material
        {
            get
            {
                if (!mOwn && mMaterial != null) mMaterial = new Material(mMaterial) { name = mMaterial.name + " (Instance)" };
                mOwn = true;
                return mMaterial;
            }
            set { mMaterial = value; mOwn = true; }
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { mBlock.mValues = new Dictionary<string, object>(properties.mValues); }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] mPositions = new Vector3[0];
        public float widthMultiplier { get; set; } = 1;
        public int positionCount { get { return mPositions.Length; } set { Array.Resize(ref mPositions, value); } }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, mPositions, Math.Min(positions.Length, mPositions.Length)); }
    }
}
