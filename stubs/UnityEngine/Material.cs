// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: held only. A shader is a name; a material
// holds the colours, floats and keywords set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>Any name gives a shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        /// <summary>Stable for the run: each new name gets the next id.</summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) => m_Shader = shader;

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            colors = new Dictionary<int, Color>(source.colors);
            floats = new Dictionary<int, float>(source.floats);
            keywords = new HashSet<string>(source.keywords);
        }

        private Material() { }

        public Shader shader { get => m_Shader; set => m_Shader = value; }

        /// <summary>The stand-in's shaders carry every property.</summary>
        public bool HasProperty(int nameID) => true;

        /// <summary>An unset colour reads white, as a shader's colour properties default.</summary>
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : Color.white;
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float f) ? f : 0f;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => colors[nameID] = value;

        internal MaterialPropertyBlock Copy()
        {
            var copy = new MaterialPropertyBlock();
            foreach (KeyValuePair<int, Color> pair in colors) copy.colors[pair.Key] = pair.Value;
            return copy;
        }
    }
}
