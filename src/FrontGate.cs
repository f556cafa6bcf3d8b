using System;
using UnityEngine;

/// <summary>
/// Bir doğma noktası grubunun kapısı: grup, openWave dalgasından itibaren açıktır. Kapı açılınca
/// engelleri kalkar ve bütün kapılar için ortak AnyGateOpened olayı cephenin adıyla bildirilir.
/// WaveManager doğma noktalarını üst nesnelerindeki kapıya sorar; kapısı olmayan nokta hep açıktır.
/// </summary>
public class FrontGate : MonoBehaviour
{
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private string frontName = "YENİ CEPHE";
    [Tooltip("Kapı bu dalga başlayınca açılır")]
    [SerializeField] private int openWave = 5;
    [Tooltip("Kapı kapalıyken duran engeller (çit, kapı kanadı); açılınca gizlenir")]
    [SerializeField] private GameObject[] closedObjects = new GameObject[0];

    private bool opened;

    /// <summary>Bir kapı açıldığında cephenin adıyla bildirilir.</summary>
    public static event Action<string> AnyGateOpened;

    public bool IsOpenAt(int wave) => wave >= openWave;

    private void OnEnable()
    {
        waveManager.WaveStarted += OnWaveStarted;
    }

    private void OnDisable()
    {
        waveManager.WaveStarted -= OnWaveStarted;
    }

    private void Start()
    {
        SetOpen(IsOpenAt(waveManager.CurrentWave));
    }

    /// <summary>
    /// Only the wave that first opens the gate raises AnyGateOpened. A gate found already open,
    /// as after a save restores a later wave, opens silently.
    /// </summary>
    private void OnWaveStarted(int wave)
    {
        if (opened || !IsOpenAt(wave))
        {
            return;
        }

        SetOpen(true);
        if (!IsOpenAt(wave - 1))
        {
            AnyGateOpened?.Invoke(frontName);
        }
    }

    private void SetOpen(bool open)
    {
        opened = open;
        foreach (GameObject blocker in closedObjects)
        {
            blocker.SetActive(!open);
        }
    }
}
