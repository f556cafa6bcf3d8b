/*
 * Tracks the run's score from zombie deaths and wave events and keeps the best score and best wave
 * in PlayerPrefs. Records load in Awake, score events are followed only while the component is
 * enabled, and SaveRecords writes whichever record was beaten.
 */
using UnityEngine;

public class ScoreKeeper : MonoBehaviour
{
    [SerializeField] private int waveBonusPerWave = 100;
    [SerializeField] private WaveManager waveManager;

    private const string BestScoreKey = "BestScore";
    private const string BestWaveKey = "BestWave";

    public int Score { get; private set; }
    public int BestScore { get; private set; }
    public int BestWave { get; private set; }

    private void Awake()
    {
        // Missing keys read as 0, so any positive result counts as a record.
        BestScore = PlayerPrefs.GetInt(BestScoreKey, 0);
        BestWave = PlayerPrefs.GetInt(BestWaveKey, 0);
    }

    private void OnEnable()
    {
        Zombie.AnyZombieDied += OnZombieDied;
        waveManager.WaveCompleted += OnWaveCompleted;
        waveManager.WaveStartedEarly += OnWaveStartedEarly;
    }

    private void OnDisable()
    {
        Zombie.AnyZombieDied -= OnZombieDied;
        waveManager.WaveCompleted -= OnWaveCompleted;
        waveManager.WaveStartedEarly -= OnWaveStartedEarly;
    }

    public void RestoreScore(int score)
    {
        // Negative restored values are raised to 0.
        Score = Mathf.Max(0, score);
    }

    private void OnZombieDied(Zombie zombie)
    {
        Score += zombie.ScoreValue;
    }

    private void OnWaveCompleted(int wave)
    {
        // The bonus grows with the wave: wave 3 at 100 per wave adds 300.
        Score += wave * waveBonusPerWave;
    }

    private void OnWaveStartedEarly(int wave, float fraction)
    {
        // Scales the wave bonus by ExtraContent's ratio and the given fraction: wave 4, 100 per
        // wave, a ratio of 0.5 and a fraction of 0.3 add 60 after rounding.
        Score += Mathf.RoundToInt(wave * waveBonusPerWave * ExtraContent.Instance.EarlyStartBonusRatio * fraction);
    }

    // Yeni bir rekor kırıldıysa true döner.
    public bool SaveRecords(int waveReached)
    {
        bool isNewRecord = false;

        // Score and wave are checked separately, so beating either one returns true.
        if (Score > BestScore)
        {
            BestScore = Score;
            PlayerPrefs.SetInt(BestScoreKey, BestScore);
            isNewRecord = true;
        }

        if (waveReached > BestWave)
        {
            BestWave = waveReached;
            PlayerPrefs.SetInt(BestWaveKey, BestWave);
            isNewRecord = true;
        }

        // PlayerPrefs are saved even when no record changed.
        PlayerPrefs.Save();
        return isNewRecord;
    }
}
