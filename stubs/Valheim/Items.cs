// Stand-in for the game's item prefabs and their data, recipes with their requirements, and
// crafting stations.
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_quality = 1;
        public int m_stack = 1;

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;

        public class SharedData
        {
            public string m_name = string.Empty;
            public string m_description = string.Empty;
            public int m_maxQuality = 1;
            public float m_upgradeChance;
            public float m_breakChance;
            public float m_breakReturnIngreientsAmount;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public ItemDrop GetUpgraderResource()
    {
        foreach (Piece.Requirement requirement in m_resources)
        {
            if (requirement.m_upgraderResource) return requirement.m_resItem;
        }

        return null;
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_upgraderResource;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = string.Empty;
    public bool m_upgrader;
}
