using UnityEngine;

/// <summary>
/// Bir zombi öldüğünde kazanılan parayı zombinin üstünde yükselip solan yazıyla gösterir.
/// </summary>
public class FloatingTextSpawner : MonoBehaviour
{
    [SerializeField] private Wallet wallet;
    [SerializeField] private FloatingText textPrefab;
    [SerializeField] private float height = 2.2f;

    private void OnEnable() => wallet.ZombieRewarded += OnZombieRewarded;
    private void OnDisable() => wallet.ZombieRewarded -= OnZombieRewarded;

    private void OnZombieRewarded(Zombie zombie, int reward)
    {
        FloatingText text = Instantiate(textPrefab, zombie.transform.position + Vector3.up * height, Quaternion.identity);
        text.Show("+$" + reward);
    }
}
