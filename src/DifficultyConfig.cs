/*
 * Holds one Settings block per difficulty for the inspector. Get returns the block for a
 * Difficulty.
 */
using System;
using UnityEngine;

/// <summary>
/// Zorluk ayarları: her zorluk için zombi sayısı, zombi hızı ve para çarpanları ile taret sınırı.
/// </summary>
[CreateAssetMenu(fileName = "DifficultyConfig", menuName = "Holdout/Difficulty Config")]
public class DifficultyConfig : ScriptableObject
{
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// These defaults apply to each of the three blocks, so all of them start as the same
        /// NORMAL settings until edited.
        /// </summary>
        [SerializeField] private string displayName = "NORMAL";
        [SerializeField] private string description = "Dengeli deneyim";
        [SerializeField] private float zombieCountMultiplier = 1f;
        [SerializeField] private float zombieSpeedMultiplier = 1f;
        [SerializeField] private float moneyMultiplier = 1f;
        [Tooltip("0 = ShopConfig'teki taret sınırı")]
        [SerializeField] private int maxTurrets;

        public string DisplayName => displayName;
        public string Description => description;
        public float ZombieCountMultiplier => zombieCountMultiplier;
        public float ZombieSpeedMultiplier => zombieSpeedMultiplier;
        public float MoneyMultiplier => moneyMultiplier;
        public int MaxTurrets => maxTurrets;
    }

    [SerializeField] private Settings easy;
    [SerializeField] private Settings normal;
    [SerializeField] private Settings nightmare;

    /// <summary>
    /// Easy returns easy and Nightmare returns nightmare. Normal and any other enum value both fall
    /// to the normal block.
    /// </summary>
    public Settings Get(Difficulty difficulty) => difficulty switch
    {
        Difficulty.Easy => easy,
        Difficulty.Nightmare => nightmare,
        _ => normal,
    };
}
