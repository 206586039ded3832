// Part of the stand-in for the Unity engine (not Unity's code): ParticleSystem (its modules store their
// values; nothing is simulated), Animator, Font and AssetBundle.
using System;
using System.Drawing.Text;
using System.IO;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        internal int mMaxParticles = 1000;
        internal Vector3 mShapeScale = Vector3.one;
        public MainModule main { get { return new MainModule { m = this }; } }
        public ShapeModule shape { get { return new ShapeModule { m = this }; } }

        // Module handles: structs that read and write the particle system's values, as in Unity.
        public struct MainModule
        {
            internal ParticleSystem m;
            public int maxParticles { get { return m.mMaxParticles; } set { m.mMaxParticles = value; } }
        }
        public struct ShapeModule
        {
            internal ParticleSystem m;
            public Vector3 scale { get { return m.mShapeScale; } set { m.mShapeScale = value; } }
        }
    }

    // No animation is evaluated.
    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname); }
        // The family names of the fonts installed on the machine.
        public static string[] GetOSInstalledFontNames()
        {
            using (InstalledFontCollection fonts = new InstalledFontCollection()) return Array.ConvertAll(fonts.Families, f => f.Name);
        }
    }

    // The stand-in cannot read Unity's bundle files: an existing file opens as a bundle holding no assets.
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            if (File.Exists(path)) return new AssetBundle();
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
