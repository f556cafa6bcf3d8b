/*
 * Counts zombie kills while enabled, tracking boss kills among them. At game over it fills a panel
 * with the reason, wave, score, kills, play time and best record.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameOverScreen : MonoBehaviour
{
    [SerializeField] private GameObject panel;
    [SerializeField] private TMP_Text reasonText;
    [SerializeField] private TMP_Text resultText;
    [SerializeField] private TMP_Text recordText;

    private int kills;
    private int bossKills;

    private void Awake()
    {
        panel.SetActive(false);
    }

    private void OnEnable()
    {
        Zombie.AnyZombieDied += CountKill;
    }

    private void OnDisable()
    {
        Zombie.AnyZombieDied -= CountKill;
    }

    private void CountKill(Zombie zombie)
    {
        kills++;
        // A kill counts as a boss kill when the dead zombie also has a Boss component.
        if (zombie.GetComponent<Boss>() != null)
        {
            bossKills++;
        }
    }

    public void Show(string reason, int wave, int score, int bestWave, int bestScore, bool newRecord)
    {
        reasonText.text = reason;

        if (Net.IsOnline)
        {
            // The true argument includes inactive children, so every text starting with [R] is
            // rewritten, including ones not yet shown.
            foreach (TMP_Text text in GetComponentsInChildren<TMP_Text>(true))
            {
                if (text.text.StartsWith("[R]"))
                {
                    text.text = "[R] Ana menü";
                }
            }
        }

        // Play time is the seconds since the level loaded, shown as m:ss. For example, 125 gives
        // 2:05.
        int seconds = Mathf.RoundToInt(Time.timeSinceLevelLoad);
        // The boss segment is left out entirely when no boss was killed.
        string bossText = bossKills > 0 ? $"   •   {bossKills} boss" : "";
        resultText.text = $"Dalga {wave}   •   Skor {score}\n" +
                          $"<size=65%>{kills} öldürme{bossText}   •   {seconds / 60}:{seconds % 60:00}</size>";
        recordText.text = newRecord
            ? $"YENİ REKOR!  Dalga {bestWave}   •   Skor {bestScore}"
            : $"Rekor: Dalga {bestWave}   •   Skor {bestScore}";
        panel.SetActive(true);
    }
}
