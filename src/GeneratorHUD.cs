/*
 * Each frame, scales the generator health bar to the health fraction and blinks a warning while
 * the generator is under attack.
 */
using UnityEngine;
using UnityEngine.UI;

public class GeneratorHUD : MonoBehaviour
{
    [SerializeField] private Generator generator;
    [SerializeField] private RectTransform fill;
    [SerializeField] private GameObject warning;
    [SerializeField] private float warningBlinksPerSecond = 3f;

    private void Update()
    {
        Health health = generator.Health;
        fill.localScale = new Vector3(health.CurrentHealth / health.MaxHealth, 1f, 1f);

        // At 3 blinks per second, each cycle lasts about 0.33 s and the warning is on for its
        // first 60%, about 0.2 s.
        bool blinkOn = Mathf.Repeat(Time.time * warningBlinksPerSecond, 1f) < 0.6f;
        warning.SetActive(generator.IsUnderAttack && blinkOn);
    }
}
