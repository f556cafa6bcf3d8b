/*
 * Stretches the fill rect horizontally each frame by movement.Stamina01.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaBar : MonoBehaviour
{
    [SerializeField] private PlayerMovement movement;
    [SerializeField] private RectTransform fill;

    private void Update()
    {
        fill.localScale = new Vector3(movement.Stamina01, 1f, 1f);
    }
}
