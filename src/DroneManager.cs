/*
 * Spawns drones of one prefab into a fixed array of maxDrones slots and keeps Count equal to the
 * number of filled slots. Spawn takes the first empty slot and passes its index to the drone, so
 * the drone flies at that slot's offset. The manager listens for the drone's Destroyed event to
 * free the slot again. It also reports on living drones and disables their Drone components when
 * the game ends.
 */
using System.Collections.Generic;
using UnityEngine;

// Belirli bir türden dronelar; slot bazlı çalışır: aynı türden aynı anda en fazla maxDrones Drone yaşar.
public class DroneManager : MonoBehaviour
{
    [SerializeField] private Drone dronePrefab;
    [SerializeField] private Transform player;
    [SerializeField] private int maxDrones = 1;
    [SerializeField] private GameManager gameManager;

    private Drone[] slots;
    public int MaxDrones => maxDrones;
    public Drone DronePrefab => dronePrefab;
    public string PrefabName => dronePrefab != null ? dronePrefab.name : "";

    public int Count { get; private set; }
    public bool HasDrone => Count > 0;
    public bool IsFull => Count >= maxDrones;

    private void Awake()
    {
        // Sized once here, and every later slot lookup and IsFull check depends on this array.
        slots = new Drone[maxDrones];
    }

    private void OnEnable()
    {
        gameManager.GameEnded += OnGameEnded;
    }

    private void OnDisable()
    {
        gameManager.GameEnded -= OnGameEnded;
    }

    private void OnGameEnded()
    {
        foreach (var drone in slots)
        {
            // Disabling the component stops its Update, so the drone stays where it is without
            // moving or shooting.
            if (drone != null) drone.enabled = false;
        }
    }

    public Drone Weakest()
    {
        Drone weakest = null;
        foreach (var drone in slots)
        {
            if (drone == null) continue;
            // Strict less-than keeps the earlier slot on equal health, and the result is null when
            // no drone exists.
            if (weakest == null || drone.Health.CurrentHealth < weakest.Health.CurrentHealth) weakest = drone;
        }
        return weakest;
    }

    // Şu an yaşayan her drone'un can listesi.
    public List<float> GetHealths()
    {
        List<float> healths = new List<float>();
        foreach (var drone in slots)
            if (drone != null) healths.Add(drone.Health.CurrentHealth);
        return healths;
    }

    // health > 0 verilirse drone bu canla başlar.
    public Drone Spawn(float health = 0f)
    {
        // The lowest free index is reused, so a replacement for a lost slot-0 drone takes slot 0's
        // position.
        int slot = System.Array.IndexOf(slots, null);
        if (slot < 0) return null; // bu türden zaten maxDrones tane var

        Drone drone = Instantiate(dronePrefab);
        drone.Init(player, slot);
        // Applied after Init has set max health from the config; zero or less leaves whatever
        // health Init gave.
        if (health > 0f) drone.Health.SetCurrentHealth(health);
        drone.Destroyed += OnDroneDestroyed;
        slots[slot] = drone;
        Count++;
        return drone;
    }

    private void OnDroneDestroyed(Drone drone)
    {
        int slot = System.Array.IndexOf(slots, drone);
        // A drone not held in any slot is ignored, so Count isn't lowered for it.
        if (slot < 0) return;

        slots[slot] = null;
        Count--;
    }
}
