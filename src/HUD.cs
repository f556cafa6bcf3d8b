/*
 * Polls player, weapon, wave, wallet and score state every frame and rewrites the HUD texts. Only
 * the weapon icon and name are cached, through shownWeapon. They are redrawn only when the current
 * weapon changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HUD : MonoBehaviour
{
    [SerializeField] private Health playerHealth;
    [SerializeField] private PlayerWeapon weapon;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private Wallet wallet;
    [SerializeField] private ScoreKeeper scoreKeeper;

    [Header("Can")]
    [SerializeField] private RectTransform healthFill;
    [SerializeField] private TMP_Text healthText;

    [Header("Sol üst")]
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text waveNumberText;

    [Header("Silah kutusu")]
    [SerializeField] private Image weaponIcon;
    [SerializeField] private TMP_Text weaponNameText;
    [SerializeField] private TMP_Text ammoText;

    [Header("Diğer")]
    [SerializeField] private TMP_Text waveText;
    [SerializeField] private TMP_Text scoreText;
    [SerializeField] private TMP_Text recordText;

    private WeaponData shownWeapon;

    private void Update()
    {
        float current = playerHealth.CurrentHealth;
        float max = playerHealth.MaxHealth;
        // The fraction is clamped to 0..1, and a max of zero gives an empty bar.
        healthFill.localScale = new Vector3(max > 0f ? Mathf.Clamp01(current / max) : 0f, 1f, 1f);
        // Values are rounded up, so 0.4 health still shows 1 rather than 0.
        healthText.text = $"{Mathf.CeilToInt(current)} / {Mathf.CeilToInt(max)}";

        moneyText.text = $"CASH: ${wallet.Money:N0}";
        waveNumberText.text = $"WAVE: {waveManager.CurrentWave}";
        scoreText.text = $"SCORE: {scoreKeeper.Score:N0}";
        recordText.text = $"Rekor: Dalga {scoreKeeper.BestWave} • Skor {scoreKeeper.BestScore:N0}";

        UpdateWeaponBox();
        UpdateWaveText();
    }

    private void UpdateWeaponBox()
    {
        WeaponData weaponData = weapon.CurrentWeapon;

        // This is a reference comparison: the sprite and name are rewritten only when the weapon
        // object changes.
        if (weaponData != shownWeapon)
        {
            shownWeapon = weaponData;
            weaponIcon.sprite = weaponData.Icon;
            // The image is hidden for weapons that have no icon.
            weaponIcon.enabled = weaponData.Icon != null;
            weaponNameText.text = TurkishText.Upper(weaponData.DisplayName);
        }

        // A magazine size of zero or less gets the melee label instead of ammo counts.
        if (weapon.MagazineSize <= 0)
        {
            ammoText.text = "YAKIN DÖVÜŞ";
        }
        else
        {
            ammoText.text = weapon.IsReloading ? "DOLDURULUYOR..." : $"{weapon.AmmoInMagazine} / {weapon.MagazineSize}";
        }
    }

    private void UpdateWaveText()
    {
        if (waveManager.IsBreak)
        {
            // Wave 0 during a break means no wave has run yet, so the prepare title is shown.
            string title = waveManager.CurrentWave == 0 ? "Hazırlan" : $"Dalga {waveManager.CurrentWave} temizlendi";
            // Break time is rounded up, so 0.2 seconds left reads as 1.
            waveText.text = $"{title}\nSonraki dalga: {Mathf.CeilToInt(waveManager.BreakTimeLeft)} sn   [G] başlat";
        }
        else
        {
            waveText.text = $"DALGA {waveManager.CurrentWave}\nKalan zombi: {waveManager.ZombiesRemaining}";
        }
    }
}
