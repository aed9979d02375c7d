// Stand-in for the game's Player and Inventory: the upgrade seeds stored per character, the
// crafting station the player stands at, the inventory and the roll of an upgrade attempt.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public string m_playerName = string.Empty;
    public Dictionary<int, int> m_itemUpgradeSeeds = new Dictionary<int, int>();
    public CraftingStation m_currentStation;

    private readonly Inventory m_inventory = new Inventory();

    public string GetPlayerName() => m_playerName;

    public Inventory GetInventory() => m_inventory;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public void Message(MessageHud.MessageType type, string msg) => MessageHud.instance.ShowMessage(type, msg);

    // One roll: the stored seed, or on a first attempt one made from the character name, seeds
    // Unity's generator; the roll is drawn, and the next seed is drawn and stored under the key.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetItemUpgradeChance(int hash)
    {
        if (!m_itemUpgradeSeeds.TryGetValue(hash, out int seed))
        {
            seed = GetPlayerName().GetStableHashCode() ^ hash;
        }

        UnityEngine.Random.InitState(seed);
        float roll = UnityEngine.Random.value;
        m_itemUpgradeSeeds[hash] = UnityEngine.Random.Range(0, 99999999);
        return roll;
    }
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item);

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        }

        return count;
    }
}

public static class StringExtensionMethods
{
    // 32-bit FNV-1a over the string's UTF-16 code units.
    public static int GetStableHashCode(this string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
        {
            hash = unchecked((hash ^ c) * 16777619);
        }

        return unchecked((int)hash);
    }
}
