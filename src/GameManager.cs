/*
 * Ends a run once, disabling player movement, weapon, waves and scoring. It saves records only
 * when offline, shows the end screen, notifies clients when hosting, and raises GameEnded. Online,
 * a local death goes to NetGame instead of ending the game here. Once the game is over and
 * restartDelay has passed, pressing reload closes the online session, or reloads the active scene
 * when offline.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Oyun bitince oyuncu hareketini, ateşi ve dalgaları kapatır, rekorları kaydeder ve oyun sonu ekranını gösterir.
/// Oyun bittikten sonra yeniden doldurma tuşu oyunu yeniden başlatır (çevrimiçiyse oturumu kapatır).
/// </summary>
public class GameManager : MonoBehaviour
{
    [SerializeField] private InputReader input;
    [SerializeField] private Health playerHealth;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private PlayerWeapon playerWeapon;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private ScoreKeeper scoreKeeper;
    [SerializeField] private GameOverScreen gameOverScreen;
    [SerializeField] private float restartDelay = 1f;

    private float gameOverTime;

    public bool IsGameOver { get; private set; }
    public int CurrentWave => waveManager.CurrentWave;

    /// <summary>Oyun bitince bir kez çalışır.</summary>
    public event Action GameEnded;

    private void OnEnable()
    {
        // Read only when the component is enabled. Toggling admin mode later has no effect here
        // until OnEnable runs again.
        playerHealth.Invulnerable = AdminMode.Enabled;
        playerHealth.Died += OnPlayerDied;
        input.ReloadPressed += OnReloadPressed;
    }

    private void OnDisable()
    {
        playerHealth.Died -= OnPlayerDied;
        input.ReloadPressed -= OnReloadPressed;
    }

    private void OnPlayerDied()
    {
        // If the game is online but NetGame.Instance is null, this falls through to the local game
        // over.
        if (Net.IsOnline && NetGame.Instance != null)
        {
            NetGame.Instance.OnLocalPlayerDied();
            return;
        }
        GameOver("Öldün");
    }

    public void GameOver(string reason)
    {
        // This guard makes repeat calls do nothing, so GameEnded fires only once.
        if (IsGameOver)
        {
            return;
        }

        IsGameOver = true;
        gameOverTime = Time.time;
        playerMovement.enabled = false;
        playerWeapon.enabled = false;
        waveManager.enabled = false;

        // The && short-circuit skips SaveRecords entirely when online and leaves newRecord false.
        var newRecord = !Net.IsOnline && scoreKeeper.SaveRecords(waveManager.CurrentWave);
        scoreKeeper.enabled = false;
        gameOverScreen.Show(reason, waveManager.CurrentWave, scoreKeeper.Score, scoreKeeper.BestWave,
            scoreKeeper.BestScore, newRecord);
        if (Net.IsHost)
        {
            NetGame.Instance?.BroadcastGameOver(reason);
        }

        GameEnded?.Invoke();
    }

    private void OnReloadPressed()
    {
        // Example: if gameOverTime is 30 and restartDelay is 1, presses before time 31 are
        // ignored.
        if (!IsGameOver || Time.time < gameOverTime + restartDelay)
        {
            return;
        }

        if (Net.IsOnline)
        {
            NetSession.Instance.Close(null);
            return;
        }
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
