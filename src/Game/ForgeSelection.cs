using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Items;

namespace ForgeOracle.Plugin.Game
{
    // A forge selection: a player at an upgrader, with a recipe on a
    // selected item and, when the recipe has one, its Forge of Potential idol.
    internal sealed class ForgeSelection
    {
        /// <summary>
        /// This is private so that a selection only comes from From, after the upgrader and null
        /// checks have passed.
        /// </summary>
        ForgeSelection(Player player, CraftingStation station, Recipe recipe, ItemDrop.ItemData item, ItemDrop idol)
        {
            Player = player;
            Station = station;
            Recipe = recipe;
            Item = item;
            Idol = idol;
        }

        public Player Player { get; }
        public CraftingStation Station { get; }
        public Recipe Recipe { get; }
        public ItemDrop.ItemData Item { get; }

        // The Forge of Potential idol the recipe consumes; null only in
        // FromGui/FromCraft-produced selections carrying NoUpgraderResource.
        public ItemDrop Idol { get; }

        public int CurrentQuality { get { return Item.m_quality; } }
        /// <summary>
        /// The level an attempt aims for, one above the current level. For example, +3 gives +4.
        /// Nothing here caps it at m_maxQuality.
        /// </summary>
        public int TargetQuality { get { return Item.m_quality + 1; } }

        // The upgrader the player is standing at, when it actually uses the Forge of
        // Potential; null for every other crafting station.
        public static CraftingStation CurrentUpgrader(Player player)
        {
            CraftingStation station = player.GetCurrentCraftingStation();
            // A station counts only when its m_upgrader flag is set. Ordinary workbenches give
            // null.
            return station != null && station.m_upgrader ? station : null;
        }

        /// <summary>
        /// This reads the recipe and item highlighted in the crafting list, which is what the
        /// overlay predicts for.
        /// </summary>
        public static SelectionState FromGui(InventoryGui gui, Player player, out ForgeSelection selection)
        {
            return From(player, gui.m_selectedRecipe.Recipe, gui.m_selectedRecipe.ItemData, out selection);
        }

        /// <summary>
        /// This reads the recipe and item queued for crafting. AttemptRecorder.Begin uses it to
        /// capture the attempt that is actually being made.
        /// </summary>
        public static SelectionState FromCraft(InventoryGui gui, Player player, out ForgeSelection selection)
        {
            return From(player, gui.m_craftRecipe, gui.m_craftUpgradeItem, out selection);
        }

        /// <summary>
        /// Identity comes from the recipe's output prefab and its shared data, not from the
        /// selected item instance.
        /// </summary>
        public ItemIdentity Identity()
        {
            ItemDrop.ItemData.SharedData shared = Recipe.m_item.m_itemData.m_shared;
            return new ItemIdentity(Recipe.m_item.gameObject.name, shared.m_name, shared.m_maxQuality);
        }

        static SelectionState From(
            Player player,
            Recipe recipe,
            ItemDrop.ItemData item,
            out ForgeSelection selection)
        {
            // The out value stays null for NotAtUpgrader and NoSelection. Callers must check the
            // state before using it.
            selection = null;

            CraftingStation station = CurrentUpgrader(player);
            if (station == null)
            {
                return SelectionState.NotAtUpgrader;
            }

            if (recipe == null || item == null || recipe.m_item == null)
            {
                return SelectionState.NoSelection;
            }

            ItemDrop idol = FindIdol(recipe);
            // A selection is still built when there is no idol, so NoUpgraderResource comes with a
            // usable selection whose Idol is null.
            selection = new ForgeSelection(player, station, recipe, item, idol);
            return idol != null ? SelectionState.Ready : SelectionState.NoUpgraderResource;
        }

        static ItemDrop FindIdol(Recipe recipe)
        {
            if (recipe.m_resources == null)
            {
                return null;
            }

            // The first requirement flagged as an upgrader resource is the one taken as the idol.
            foreach (Piece.Requirement req in recipe.m_resources)
            {
                if (req.m_upgraderResource)
                {
                    return req.m_resItem;
                }
            }

            return null;
        }
    }
}
