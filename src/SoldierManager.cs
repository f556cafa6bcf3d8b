using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Askerleri sahneye çıkarır ve sahadakileri tutar. Her türden en fazla bir asker olur. Yeni
/// doğanlar, çıkış noktasının yanında türlerine göre ayrılmış bir yuvaya konur. Sahadaki asker
/// sayısı kadar siper noktası açılır.
/// </summary>
public class SoldierManager : MonoBehaviour
{
    /// <summary>
    /// The index is (int)SoldierType, so the array order must follow the enum. The array length
    /// also sets the spawn slot layout.
    /// </summary>
    [SerializeField] private Soldier[] prefabs;
    [SerializeField] private Transform spawnPoint;
    [Tooltip("Askerlerin çıkış noktasında yan yana doğarken aralarındaki mesafe")]
    [SerializeField] private float slotSpacing = 1f;
    [SerializeField] private CoverPoint[] coverPoints;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private SoldierUpgrades upgrades;

    private readonly List<Soldier> soldiers = new List<Soldier>();

    public IReadOnlyList<Soldier> Soldiers => soldiers;

    public event Action SoldiersChanged;

    private void OnEnable()
    {
        gameManager.GameEnded += OnGameEnded;
        if (waveManager != null)
        {
            waveManager.WaveCompleted += OnWaveCompleted;
        }
    }

    private void OnDisable()
    {
        gameManager.GameEnded -= OnGameEnded;
        if (waveManager != null)
        {
            waveManager.WaveCompleted -= OnWaveCompleted;
        }
    }

    /// <summary>Dalga bitince sahadaki sağlıkçı hasarlı askerleri iyileştirir</summary>
    private void OnWaveCompleted(int wave)
    {
        Soldier medic = Find(SoldierType.Medic);
        if (medic != null)
        {
            medic.HealAllDamaged(soldiers);
        }
    }

    private void Start()
    {
        UpdateCoverPoints();
    }

    public bool Has(SoldierType type)
    {
        return Find(type) != null;
    }

    public Soldier Prefab(SoldierType type)
    {
        return prefabs[(int)type];
    }

    public Soldier Find(SoldierType type)
    {
        foreach (Soldier soldier in soldiers)
        {
            if (soldier.Type == type)
            {
                return soldier;
            }
        }
        return null;
    }

    /// <summary>
    /// Türü sahneye çıkarır (zaten varsa onu döndürür). position verilirse tam oraya, yoksa türün
    /// yuvasına; health verilirse o canla doğar.
    /// </summary>
    public Soldier Spawn(SoldierType type, Vector3? position = null, float health = 0f)
    {
        // When the type is already on the field, position and health are ignored and the existing
        // soldier is returned.
        if (Has(type))
        {
            return Find(type);
        }

        Vector3 at = position ?? SpawnSlot(type);
        Soldier soldier = Instantiate(prefabs[(int)type], at, spawnPoint.rotation);
        // Init askerin kendi Start'ından önce çağrılır
        soldier.Init(upgrades);
        // A health of 0 or less keeps the prefab's own health.
        if (health > 0f)
        {
            soldier.Health.SetCurrentHealth(health);
        }

        soldier.Died += OnSoldierDied;
        // The soldier must be in the list before UpdateCoverPoints so that the new count opens its
        // cover point.
        soldiers.Add(soldier);
        UpdateCoverPoints();
        SoldiersChanged?.Invoke();
        return soldier;
    }

    // Çıkış noktasının sağına/soluna türe göre dizilen yuva; en yakın NavMesh noktasına yapışır,
    // yakında NavMesh yoksa çıkış noktasının kendisi kullanılır
    private Vector3 SpawnSlot(SoldierType type)
    {
        // The slots are centred on the spawn point. With 6 prefabs and spacing 1, type 0 sits at
        // -2.5 and type 5 at +2.5.
        float sideways = ((int)type - (prefabs.Length - 1) * 0.5f) * slotSpacing;
        // The NavMesh search radius is 1 unit.
        if (NavMesh.SamplePosition(spawnPoint.position + spawnPoint.right * sideways, out NavMeshHit hit, 1f, NavMesh.AllAreas))
        {
            return hit.position;
        }
        return spawnPoint.position;
    }

    private void OnSoldierDied(Soldier soldier)
    {
        soldiers.Remove(soldier);
        UpdateCoverPoints();
        SoldiersChanged?.Invoke();
    }

    /// <summary>
    /// Sahadaki asker sayısı kadar siper noktasını sırayla açar, kalanları kapatır.
    /// </summary>
    private void UpdateCoverPoints()
    {
        for (int i = 0; i < coverPoints.Length; i++)
        {
            // Cover points open in array order. The first N stay open whichever soldiers are
            // alive.
            coverPoints[i].SetActive(i < soldiers.Count);
        }
    }

    private void OnGameEnded()
    {
        foreach (Soldier soldier in soldiers)
        {
            soldier.Stop();
        }
    }

}
