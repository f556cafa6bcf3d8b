/*
 * Keeps a static list of active cover points. SetActive toggles the marker and list membership,
 * disabling a point drops it, and IsInCover checks whether any active point lies within a radius
 * measured on the horizontal plane only.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoverPoint : MonoBehaviour
{
    [SerializeField] GameObject marker; // yeşil parlak halka, sadece aktifken yanar

    public bool IsActive { get; private set; }

    static readonly List<CoverPoint> active = new List<CoverPoint>();

    void Awake() => SetActive(false);

    void OnDisable() => active.Remove(this);

    public void SetActive(bool value)
    {
        IsActive = value;
        if (marker != null) marker.SetActive(value);
        // Removing before adding keeps each point in the list at most once, even when
        // SetActive(true) is called repeatedly.
        active.Remove(this);
        if (value) active.Add(this);
    }

    public static bool IsInCover(Vector3 position, float radius)
    {
        foreach (CoverPoint c in active)
        {
            Vector3 d = c.transform.position - position;
            d.y = 0f;
            if (d.sqrMagnitude <= radius * radius) return true;
        }
        return false;
    }
}
