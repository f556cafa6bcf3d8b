/*
 * Marks a spot the player can use, holding a display name, a linked menu and a flat range check.
 */
using UnityEngine;

// Etkileşim noktası: oyuncu yatay menzile girdiğinde bağlı menü açılabilir.
public class Bench : MonoBehaviour
{
    [SerializeField] private string displayName = "Tezgah";
    [SerializeField] private float interactRange = 2.5f;
    [SerializeField] private BenchMenu menu;

    public string DisplayName => displayName;
    public BenchMenu Menu => menu;

    public bool IsInRange(Vector3 position)
    {
        Vector3 delta = position - transform.position;
        // Height is dropped, so with range 2.5 an offset of (2, 5, 1.5) gives 4 + 2.25 = 6.25 and
        // counts as in range.
        delta.y = 0f;
        return delta.sqrMagnitude <= interactRange * interactRange;
    }
}
