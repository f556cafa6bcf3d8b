/*
 * Tracks which upgrade nodes the player owns and caches the per-type, per-effect totals of their
 * amounts. TryBuy and Restore change the owned set, and both end in Recalculate, which rebuilds
 * the totals and raises Changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Satın alınmış asker upgrade'lerinin durumu. Sahip olunan düğümlerin miktarları, tip ve etki
/// başına toplanarak tutulur.
/// </summary>
public class SoldierUpgrades : MonoBehaviour
{
    [SerializeField] private SoldierUpgradeTree tree;
    [SerializeField] private Wallet wallet;

    private readonly HashSet<string> owned = new HashSet<string>();
    private readonly Dictionary<(SoldierType, UpgradeEffect), float> totals = new Dictionary<(SoldierType, UpgradeEffect), float>();

    public SoldierUpgradeTree Tree => tree;

    public event Action Changed;

    public bool IsOwned(SoldierUpgradeTree.Node node) => owned.Contains(node.Id);

    public bool IsUnlocked(SoldierUpgradeTree.Node node) => string.IsNullOrEmpty(node.Prerequisite) || owned.Contains(node.Prerequisite);

    public bool CanBuy(SoldierUpgradeTree.Node node) => !IsOwned(node) && IsUnlocked(node);

    public bool TryBuy(SoldierUpgradeTree.Node node)
    {
        // Eligibility is checked first, so the wallet is charged only for a node that can actually
        // be bought.
        if (!CanBuy(node) || !wallet.TrySpend(node.Price))
        {
            return false;
        }

        owned.Add(node.Id);
        Recalculate();
        return true;
    }

    public float Total(SoldierType type, UpgradeEffect effect) =>
        totals.TryGetValue((type, effect), out float value) ? value : 0f;

    public List<string> GetOwnedIds() => new List<string>(owned);

    /// <summary>
    /// Restore drops ids the tree no longer has. It neither checks prerequisites nor charges the
    /// wallet.
    /// </summary>
    public void Restore(IEnumerable<string> ids)
    {
        owned.Clear();
        foreach (string id in ids)
        {
            if (tree.Find(id) != null)
            {
                owned.Add(id);
            }
        }
        Recalculate();
    }

    private void Recalculate()
    {
        totals.Clear();
        foreach (SoldierUpgradeTree.Node node in tree.Nodes)
        {
            if (owned.Contains(node.Id))
            {
                var key = (node.Type, node.Effect);
                // Amounts add up per key. For example, two owned nodes for the same type and
                // effect with amounts 0.1 and 0.15 give a total of 0.25.
                totals[key] = Total(node.Type, node.Effect) + node.Amount;
            }
        }
        Changed?.Invoke();
    }
}
