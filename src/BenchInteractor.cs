/*
 * Each frame it closes a bench menu once the player leaves that bench's range, and shows the
 * prompt for the one action [E] would take. A press first closes any open menu. Otherwise, if the
 * game is not over, input is in Gameplay mode and the player is not dead online, it tries a bench
 * in range, then a nearby dropped turret, then a removable barricade, and acts on the first match.
 * GetPrompt and OnInteractPressed use the same gate and order, so the prompt names what the key
 * will do.
 */
using UnityEngine;
using TMPro;

// Oyun modunda [E]: yakındaki tezgahı açar, düşen tareti alır ya da barikatı kaldırır; ipucu metnini gösterir.
public class BenchInteractor : MonoBehaviour
{

    [SerializeField] private InputReader input;
    [SerializeField] private Transform player;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private TurretManager turretManager;
    [SerializeField] private BarricadeManager barricadeManager;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private Bench[] benches;
    [SerializeField] private TMP_Text promptText;

    private void OnEnable() => input.InteractPressed += OnInteractPressed;
    private void OnDisable() => input.InteractPressed -= OnInteractPressed;

    private void Update()
    {
        Bench open = FindOpenBench();
        // Walking out of range closes the menu, and Close also returns input to Gameplay mode.
        if (open != null && !open.IsInRange(player.position))
        {
            open.Menu.Close();
        }

        promptText.text = GetPrompt();
        // An empty prompt hides the text component instead of leaving a blank label.
        promptText.enabled = promptText.text.Length > 0;
    }

    /// <summary>
    /// Death blocks interaction only while Net.IsOnline is true; otherwise the Health lookup is
    /// skipped.
    /// </summary>
    private bool PlayerDead => Net.IsOnline && player.TryGetComponent(out Health hp) && hp.IsDead;

    private string GetPrompt()
    {
        if (gameManager.IsGameOver || input.Mode != InputMode.Gameplay || PlayerDead)
        {
            return "";
        }

        Bench bench = FindBenchInRange();
        if (bench != null)
        {
            string lockedReason = bench.Menu.LockedReason;
            // A null LockedReason means the bench can open; otherwise the reason replaces the [E]
            // hint, because Open would refuse anyway.
            return lockedReason == null
                ? "[E] " + bench.DisplayName
                : bench.DisplayName + " · " + lockedReason;
        }

        if (turretManager.FindDroppedNear(player.position) != null)
        {
            return "[E] Tareti al";
        }

        Barricade barricade = FindRemovableBarricade();
        if (barricade != null)
        {
            return "[E] Barikatı kaldır (+$" + barricadeManager.GetRemoveRefund(barricade) + ")";
        }

        return "";
    }

    private void OnInteractPressed()
    {
        // Closing an open menu comes before every other check and uses up the press.
        Bench open = FindOpenBench();
        if (open != null)
        {
            open.Menu.Close();
            return;
        }

        // Same gate as GetPrompt, so nothing happens in a state where no prompt is shown.
        if (gameManager.IsGameOver || input.Mode != InputMode.Gameplay || PlayerDead)
        {
            return;
        }

        Bench bench = FindBenchInRange();
        if (bench != null)
        {
            bench.Menu.Open();
            return;
        }

        Turret dropped = turretManager.FindDroppedNear(player.position);
        if (dropped != null)
        {
            turretManager.TryPickUp(dropped);
            return;
        }

        Barricade removable = FindRemovableBarricade();
        if (removable != null)
        {
            barricadeManager.Remove(removable);
        }
    }

    // Barikat kaldırma mola aşamasına özeldir; savaş devam ederken [E] o barikatlara girmez (Tezgah/Top bu kısıtlamadan muaf).
    private Barricade FindRemovableBarricade()
    {
        // Missing managers are tolerated here, and nothing is offered outside a break or while a
        // barricade or turret is being carried.
        if (barricadeManager == null || waveManager == null || !waveManager.IsBreak || barricadeManager.IsCarrying || turretManager.IsCarrying)
        {
            return null;
        }
        return barricadeManager.FindPlacedNear(player.position);
    }

    private Bench FindOpenBench()
    {
        // Returns the first open menu in array order, or null when none is open.
        foreach (Bench bench in benches)
        {
            if (bench.Menu.IsOpen)
            {
                return bench;
            }
        }
        return null;
    }

    private Bench FindBenchInRange()
    {
        // When ranges overlap, the bench listed first in the array wins.
        foreach (Bench bench in benches)
        {
            if (bench.IsInRange(player.position))
            {
                return bench;
            }
        }
        return null;
    }
}
