/*
 * Runs the in-game pause menu, opened and closed through the input reader's PausePressed event.
 * One key press works through a priority order: leave the settings view, resume, close an open
 * bench menu, and only then pause. Pausing remembers the current input mode and restores it on
 * resume. Game time is frozen only offline. The settings view steps values in SettingsStore and
 * relabels from it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private InputReader input;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private BenchMenu[] benchMenus;
    [SerializeField] private GameObject panel;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private string mainMenuScene = "MainMenu";

    [Header("Ayarlar görünümü")]
    [SerializeField] private GameObject mainView;
    [SerializeField] private GameObject settingsView;
    [SerializeField] private Button[] settingButtons;
    [SerializeField] private TMP_Text[] settingLabels;
    [SerializeField] private Button backButton;
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private TMP_Text escHintLabel;

    private static readonly string[] SettingNames = { "TAM EKRAN", "ÇÖZÜNÜRLÜK", "GRAFİK", "SES" };

    private InputMode modeBeforePause;

    /// <summary>
    /// The panel's active state is the single source of truth for whether the game is paused.
    /// </summary>
    public bool IsPaused => panel.activeSelf;

    private void Awake()
    {
        // The panel starts hidden, so IsPaused is false until Pause runs.
        panel.SetActive(false);
        resumeButton.onClick.AddListener(Resume);
        mainMenuButton.onClick.AddListener(GoToMainMenu);
        settingsButton.onClick.AddListener(() => ShowSettings(true));
        backButton.onClick.AddListener(() => ShowSettings(false));
        for (int i = 0; i < settingButtons.Length; i++)
        {
            // A per-iteration copy, so each button's lambda keeps its own index instead of the
            // shared loop variable.
            int index = i;
            settingButtons[i].onClick.AddListener(() =>
            {
                // Button i steps setting i, and the labels are refreshed right away to show the
                // new value.
                SettingsStore.Step(index);
                RefreshSettingLabels();
            });
        }
    }

    private void ShowSettings(bool show)
    {
        mainView.SetActive(!show);
        settingsView.SetActive(show);
        titleLabel.text = show ? "AYARLAR" : "DURAKLATILDI";
        escHintLabel.text = show ? "Geri" : "Devam";
        if (show) RefreshSettingLabels();
    }

    private void RefreshSettingLabels()
    {
        for (int i = 0; i < settingLabels.Length; i++)
            settingLabels[i].text = SettingNames[i] + ": " + SettingsStore.Describe(i);
    }

    private void OnEnable() { input.PausePressed += OnPausePressed; }
    private void OnDisable() { input.PausePressed -= OnPausePressed; }

    private void OnPausePressed()
    {
        if (IsPaused)
        {
            // Ayarlar ekranindaysak ESC once ana gorunume geri doner, degilse oyun devam eder.
            if (settingsView.activeSelf) ShowSettings(false);
            else Resume();
            return;
        }

        // Zaten bir menu acikken ESC onu kapatir; altinda pause acilmaz.
        foreach (BenchMenu menu in benchMenus)
        {
            // Only the first open bench menu is closed per press.
            if (menu.IsOpen)
            {
                menu.Close();
                return;
            }
        }

        // Pressing pause does nothing after game over.
        if (!gameManager.IsGameOver) Pause();
    }

    private void Pause()
    {
        // Captured before switching to Paused, so Resume can restore whatever mode was active, not
        // a fixed one.
        modeBeforePause = input.Mode;
        input.SetMode(InputMode.Paused);
        // Always opens on the main view, even if it was closed while in settings.
        ShowSettings(false);
        panel.SetActive(true);
        // Online modda zaman durdurulmaz.
        if (!Net.IsOnline) Time.timeScale = 0f;
    }

    private void Resume()
    {
        panel.SetActive(false);
        if (!Net.IsOnline) Time.timeScale = 1f;
        input.SetMode(modeBeforePause);
    }

    private void GoToMainMenu()
    {
        // Time.timeScale is global and survives scene loads, so it is reset before leaving.
        Time.timeScale = 1f;
        // Online oyunda sahne yuklemek yerine oturum kapatilir.
        if (Net.IsOnline)
        {
            NetSession.Instance.Close(null);
            return;
        }
        SceneManager.LoadScene(mainMenuScene);
    }
}
