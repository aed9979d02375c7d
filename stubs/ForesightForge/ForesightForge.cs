// Stand-in for the ForesightForge mod: its plug-in, whose setting picks how a failed upgrade is
// settled, and its upgrade simulator. In TierScaled mode its Harmony prefix on
// InventoryGui.DoCrafting makes an attempt with an idol itself and settles a failure by the simulator.
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace ForesightForge
{
    public enum OutcomeMode
    {
        Vanilla,
        TierScaled
    }

    public enum FailureType
    {
        NoChange,
        Downgrade,
        Break
    }

    [BepInPlugin(Guid, "ForesightForge", "1.4.2")]
    public class ForesightForgePlugin : BaseUnityPlugin
    {
        public const string Guid = "com.modauthor.foresightforge";

        private static ConfigEntry<OutcomeMode> _mode;

        public static OutcomeMode EffectiveOutcomeMode => _mode?.Value ?? OutcomeMode.TierScaled;

        private void Awake()
        {
            _mode = Config.Bind("General", "OutcomeMode", OutcomeMode.TierScaled,
                "Vanilla keeps the game's failures; TierScaled narrows breaking by idol tier and adds level loss.");
            new Harmony(Guid).Patch(AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.DoCrafting)),
                prefix: new HarmonyMethod(typeof(ForesightForgePlugin), nameof(DoCraftingPrefix)));
        }

        // The attempt with the game's key and roll; a failure goes to the simulator. Returning true
        // lets the game's DoCrafting run.
        private static bool DoCraftingPrefix(InventoryGui __instance, Player player)
        {
            Recipe recipe = __instance.m_craftRecipe;
            ItemDrop.ItemData item = __instance.m_craftUpgradeItem;
            ItemDrop idol = recipe?.GetUpgraderResource();
            if (EffectiveOutcomeMode != OutcomeMode.TierScaled || idol == null || item == null
                || item.m_quality >= item.m_shared.m_maxQuality) return true;

            __instance.m_craftRecipe = null;
            __instance.m_craftUpgradeItem = null;
            int hash = unchecked(recipe.m_item.gameObject.name.GetStableHashCode() * 31 + item.m_quality + 1);
            float roll = player.GetItemUpgradeChance(hash);
            ItemDrop.ItemData.SharedData odds = idol.m_itemData.m_shared;
            if (roll < odds.m_upgradeChance)
            {
                Replace(__instance, player, recipe, item, item.m_quality + 1, "$msg_upgrade_success");
                return false;
            }

            switch (UpgradeSimulator.EvaluateFailure(roll, odds.m_upgradeChance, odds.m_breakChance,
                        UpgradeSimulator.GetIdolTier(idol), OutcomeMode.TierScaled))
            {
                case FailureType.Break:
                    player.GetInventory().RemoveItem(item);
                    __instance.m_selectedRecipe = default;
                    player.Message(MessageHud.MessageType.Center, "$msg_upgrade_broken");
                    break;
                // A level is lost only above quality 1.
                case FailureType.Downgrade when item.m_quality > 1:
                    Replace(__instance, player, recipe, item, item.m_quality - 1, "$msg_upgrade_downgrade");
                    break;
                default:
                    player.Message(MessageHud.MessageType.Center, "$msg_upgrade_nochange");
                    break;
            }

            return false;
        }

        // The item is taken out and a copy at the new quality is put in and selected, as the game
        // does with an upgraded item.
        private static void Replace(InventoryGui gui, Player player, Recipe recipe, ItemDrop.ItemData item,
            int quality, string message)
        {
            player.GetInventory().RemoveItem(item);
            var copy = new ItemDrop.ItemData { m_shared = item.m_shared, m_quality = quality };
            player.GetInventory().AddItem(copy);
            gui.m_selectedRecipe = new InventoryGui.RecipeDataPair(recipe, copy);
            player.Message(MessageHud.MessageType.Center, message);
        }
    }

    public static class UpgradeSimulator
    {
        // The idol's tier is its quality level.
        public static int GetIdolTier(ItemDrop idol) => Math.Max(1, idol.m_itemData.m_quality);

        // A failed roll (at or above the upgrade chance). In TierScaled mode the break band is
        // divided by the tier, and the upper half of the rest of the failures costs a level.
        public static FailureType EvaluateFailure(float roll, float upgradeChance, float breakChance, int tier,
            OutcomeMode mode)
        {
            float band = mode == OutcomeMode.TierScaled ? breakChance / tier : breakChance;
            if (roll >= 1f - band) return FailureType.Break;
            if (mode == OutcomeMode.Vanilla) return FailureType.NoChange;
            return roll >= (upgradeChance + 1f - band) / 2f ? FailureType.Downgrade : FailureType.NoChange;
        }
    }
}
