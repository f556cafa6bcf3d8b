/*
 * On Start, replaces every material on child renderers with a tinted copy: the base colour is
 * multiplied by tint, and emission is enabled and set when not black. Copies are shared across all
 * instances through a static cache, so zombies with the same source material and colours reuse one
 * material.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZombieTint : MonoBehaviour
{
    [SerializeField] private Color tint = Color.white;
    [SerializeField] private Color emission = Color.black;
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");
    /// <summary>
    /// Shared across zombies and keyed by source material, tint and emission, so equal looks reuse
    /// one material per source rather than making one per renderer.
    /// </summary>
    private static readonly Dictionary<(Material, Color, Color), Material> cache = new();

    private void Start()
    {
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            Material[] materials = renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
                if (materials[i] != null) materials[i] = Tinted(materials[i]);
            // The sharedMaterials getter returns a copy of the array, so the edited array has to
            // be assigned back.
            renderer.sharedMaterials = materials;
        }
    }

    private Material Tinted(Material source)
    {
        // A cached entry whose material has since been destroyed compares equal to null, so it is
        // rebuilt and overwritten below.
        if (cache.TryGetValue((source, tint, emission), out Material result) && result != null) return result;
        result = new Material(source);
        // Materials without a _BaseColor property are copied unchanged, apart from emission.
        if (result.HasProperty(BaseColorId)) result.SetColor(BaseColorId, source.GetColor(BaseColorId) * tint);
        if (emission != Color.black && result.HasProperty(EmissionColorId))
        {
            result.EnableKeyword("_EMISSION");
            result.SetColor(EmissionColorId, emission);
        }
        cache[(source, tint, emission)] = result;
        return result;
    }
}
