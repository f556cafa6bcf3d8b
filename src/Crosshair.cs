/*
 * Moves the crosshair to the aim position each frame and swaps it with the system cursor by input
 * mode. Gameplay shows the crosshair and hides the cursor; other modes do the reverse.
 */
using UnityEngine;

public class Crosshair : MonoBehaviour
{
    [SerializeField] private InputReader input;
    [SerializeField] private GameObject visual;
    private RectTransform rect;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        input.ModeChanged += Apply;
        // Applied at once so the display matches the current mode before any change event.
        Apply(input.Mode);
    }

    private void OnDisable()
    {
        input.ModeChanged -= Apply;
        // Restores the system cursor so it is not left hidden.
        Cursor.visible = true;
    }

    private void Update()
    {
        rect.position = input.AimScreenPosition;
    }

    private void Apply(InputMode mode)
    {
        bool gameplay = mode == InputMode.Gameplay;
        visual.SetActive(gameplay);
        Cursor.visible = !gameplay;
    }
}
