// Stand-in for UnityEngine.LayerMask: an int bit mask of layers, and the layer names the project's settings give.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] names = new string[32];

        static LayerMask()
        {
            // Unity's built-in layers.
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        [SerializeField] private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>-1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        /// <summary>Not a Unity API: host/ names a layer as the project's layer settings do.</summary>
        public static void SetLayerName(int layer, string layerName) => names[layer] = layerName;
    }
}
