/*
 * Stores the soldier upgrade catalogue as a ScriptableObject: a flat list of serialized nodes,
 * each tied to one soldier type. Find looks up a node by id, and NodesOf collects one type's
 * nodes. OnValidate checks prerequisite links in the editor. SoldierUpgrades relies on Find and
 * Nodes for ownership and totals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asker tipi başına upgrade ağacı. Her düğümün bir tipi, fiyatı, isteğe bağlı bir ön koşulu
/// (aynı tipten başka bir düğüm) ve bir etkisi vardır.
/// </summary>
[CreateAssetMenu(fileName = "SoldierUpgrades", menuName = "Holdout/Soldier Upgrade Tree")]
public class SoldierUpgradeTree : ScriptableObject
{
    /// <summary>
    /// Serializable so the node list can be edited inside the asset. The parameterless constructor
    /// is the one the serializer uses.
    /// </summary>
    [Serializable]
    public class Node
    {
        [SerializeField] private string id;
        [SerializeField] private SoldierType type;
        [SerializeField] private string displayName;
        [TextArea]
        [SerializeField] private string description;
        [SerializeField] private int price;
        [Tooltip("Boşsa ağacın kökü")]
        [SerializeField] private string prerequisite;
        [SerializeField] private UpgradeEffect effect;
        [SerializeField] private float amount;
        [SerializeField] private int column;
        [SerializeField] private int row;

        public string Id => id;
        public SoldierType Type => type;
        public string DisplayName => displayName;
        public string Description => description;
        public int Price => price;
        public string Prerequisite => prerequisite;
        public UpgradeEffect Effect => effect;
        public float Amount => amount;
        public int Column => column;
        public int Row => row;

        public Node() { }

        /// <summary>
        /// The full constructor sets every field directly and performs no checks.
        /// </summary>
        public Node(string id, SoldierType type, string displayName, string description, int price,
            string prerequisite, UpgradeEffect effect, float amount, int column, int row)
        {
            this.id = id;
            this.type = type;
            this.displayName = displayName;
            this.description = description;
            this.price = price;
            this.prerequisite = prerequisite;
            this.effect = effect;
            this.amount = amount;
            this.column = column;
            this.row = row;
        }
    }

    [SerializeField] private List<Node> nodes = new List<Node>();

    public IReadOnlyList<Node> Nodes => nodes;

    /// <summary>
    /// Find does a linear scan and returns the first node with a matching id, so a duplicate id
    /// hides any later node. It returns null when no node matches.
    /// </summary>
    public Node Find(string id)
    {
        foreach (Node node in nodes)
        {
            if (node.Id == id)
            {
                return node;
            }
        }
        return null;
    }

    /// <summary>Verilen tipin düğümlerini yeni bir listede döndürür</summary>
    public List<Node> NodesOf(SoldierType type)
    {
        // The list is new on each call, so callers can sort or change it without touching the
        // asset's list.
        List<Node> result = new List<Node>();
        foreach (Node node in nodes)
        {
            if (node.Type == type)
            {
                result.Add(node);
            }
        }
        return result;
    }

    /// <summary>
    /// Unity calls this in the editor when the asset changes. It only logs warnings and does not
    /// alter the nodes.
    /// </summary>
    private void OnValidate()
    {
        foreach (Node node in nodes)
        {
            if (!string.IsNullOrEmpty(node.Prerequisite))
            {
                Node pre = Find(node.Prerequisite);
                // A prerequisite is flagged if it names no node, names the node itself, or names a
                // node of another soldier type.
                if (pre == null || pre == node || pre.Type != node.Type)
                {
                    Debug.LogWarning($"SoldierUpgradeTree: '{node.Id}' düğümünün ön koşulu '{node.Prerequisite}' geçersiz.", this);
                }
            }
        }
    }
}
