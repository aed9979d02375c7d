// Stand-in for the game's InventoryGui, the crafting side of the inventory screen. It keeps the
// selected and the queued recipe, writes the recipe description again on every frame and makes an
// upgrade attempt by the forge rule. Nothing is drawn.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_crafting;
    public TMP_Text m_recipeDecription;
    public Button m_craftButton;

    public RecipeDataPair m_selectedRecipe;
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;

    private bool m_visible;

    public struct RecipeDataPair
    {
        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData itemData)
        {
            Recipe = recipe;
            ItemData = itemData;
        }

        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
    }

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsVisible() => m_visible;

    public void Show() => m_visible = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide() => m_visible = false;

    // The description of the selected recipe, written anew on every frame as the game does.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        Recipe recipe = m_selectedRecipe.Recipe;
        m_recipeDecription.enabled = recipe != null;
        m_recipeDecription.text = recipe == null
            ? string.Empty
            : Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_description);
    }

    // The craft button queues the selected recipe and item, then crafts at once.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftPressed()
    {
        if (m_selectedRecipe.Recipe == null) return;
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        DoCrafting(Player.m_localPlayer);
    }

    // An upgrade at a station: with a Forge of Potential idol the roll decides between success,
    // destruction and no change; without one the upgrade always succeeds. As in the game, an
    // upgraded item is taken out and a new copy one level higher is put in, which the crafting
    // list then selects.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        Recipe recipe = m_craftRecipe;
        ItemDrop.ItemData item = m_craftUpgradeItem;
        m_craftRecipe = null;
        m_craftUpgradeItem = null;
        if (recipe == null || item == null || item.m_quality >= item.m_shared.m_maxQuality) return;

        ItemDrop idol = recipe.GetUpgraderResource();
        float roll = 0f;
        ItemDrop.ItemData.SharedData odds = idol != null ? idol.m_itemData.m_shared : null;
        if (idol != null)
        {
            int hash = unchecked(recipe.m_item.gameObject.name.GetStableHashCode() * 31 + item.m_quality + 1);
            roll = player.GetItemUpgradeChance(hash);
        }

        Inventory inventory = player.GetInventory();
        if (odds == null || roll < odds.m_upgradeChance)
        {
            inventory.RemoveItem(item);
            var upgraded = new ItemDrop.ItemData { m_shared = item.m_shared, m_quality = item.m_quality + 1 };
            inventory.AddItem(upgraded);
            m_selectedRecipe = new RecipeDataPair(recipe, upgraded);
            player.Message(MessageHud.MessageType.Center, "$msg_upgrade_success");
        }
        else if (roll >= 1f - odds.m_breakChance)
        {
            inventory.RemoveItem(item);
            m_selectedRecipe = default;
            player.Message(MessageHud.MessageType.Center, "$msg_upgrade_broken");
        }
        else
        {
            player.Message(MessageHud.MessageType.Center, "$msg_upgrade_nochange");
        }
    }
}
