/*
 * Hooks several InventoryGui methods and the player's upgrade-chance method, and hands each call
 * to the plugin runtime when one exists. The UpdateRecipe, Hide and OnDestroy postfixes drive the
 * prediction panel. The OnCraftPressed prefix can stop a craft through the confirmation guard. The
 * DoCrafting prefix and postfix bracket an attempt, and the GetItemUpgradeChance postfix reports
 * each roll computed inside that bracket. A null runtime turns every hook into a no-op, and a
 * thrown exception is reported and then treated as if the hook had done nothing.
 */
using ForgeOracle.Plugin.Localization;
using HarmonyLib;
using System;

namespace ForgeOracle.Plugin.Patches
{
    /// <summary>
    /// Every body swallows into the plugin's error logger. A patch that throws breaks the vanilla
    /// call, so the failure mode of predictor code must always be "no forecast", never "no forging".
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui))]
    internal static class InventoryGuiPatches
    {
        /// <summary>
        /// Priority.Last places this postfix after other UpdateRecipe postfixes, so the panel is
        /// refreshed from whatever recipe selection they leave behind.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(nameof(InventoryGui.UpdateRecipe))]
        [HarmonyPriority(Priority.Last)]
        private static void UpdateRecipePostfix(InventoryGui __instance, Player player)
        {
            try
            {
                // The null-conditional call does nothing while no runtime is set.
                ForgeOracleClientPlugin.Runtime?.Controller.OnUpdateRecipe(__instance, player);
            }
            catch (Exception ex)
            {
                ForgeOracleClientPlugin.ReportError("UpdateRecipe", ex);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(InventoryGui.Hide))]
        private static void HidePostfix()
        {
            try
            {
                ForgeOracleClientPlugin.Runtime?.Controller.Hide();
            }
            catch (Exception ex)
            {
                ForgeOracleClientPlugin.ReportError("Hide", ex);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(InventoryGui.OnDestroy))]
        private static void OnDestroyPostfix(InventoryGui __instance)
        {
            try
            {
                ForgeOracleClientPlugin.Runtime?.Controller.OnGuiDestroyed(__instance);
            }
            catch (Exception ex)
            {
                ForgeOracleClientPlugin.ReportError("OnDestroy", ex);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(InventoryGui.OnCraftPressed))]
        private static bool OnCraftPressedPrefix(InventoryGui __instance)
        {
            try
            {
                // Returning false skips the native OnCraftPressed. Comparing with true means a
                // null runtime yields true, so the craft goes ahead.
                return ForgeOracleClientPlugin.Runtime?.Confirmation.ShouldBlock(__instance) != true;
            }
            catch (Exception ex)
            {
                ForgeOracleClientPlugin.ReportError("OnCraftPressed", ex);
                // On error the craft proceeds, so a throwing guard can never block forging.
                return true;
            }
        }
    }

    /// <summary>
    /// Brackets a crafting attempt as an observer only; it never changes the outcome. Priority.First
    /// runs the prefix ahead of other patches on DoCrafting.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
    internal static class DoCraftingObserver
    {
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static void Prefix(InventoryGui __instance, Player player)
        {
            try
            {
                // As a prefix this runs before the native crafting code, while the item is still
                // in its pre-attempt state.
                ForgeOracleClientPlugin.Runtime?.BeginAttempt(__instance, player);
            }
            catch (Exception ex)
            {
                ForgeOracleClientPlugin.ReportError("DoCrafting prefix", ex);
            }
        }

        [HarmonyPostfix]
        private static void Postfix(Player player)
        {
            try
            {
                // Runs after DoCrafting returns and closes the bracket the prefix opened, so rolls
                // observed by RollObserver in between fall inside one attempt.
                ForgeOracleClientPlugin.Runtime?.EndAttempt(player);
            }
            catch (Exception ex)
            {
                ForgeOracleClientPlugin.ReportError("DoCrafting postfix", ex);
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.GetItemUpgradeChance))]
    internal static class RollObserver
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, int hash, float __result)
        {
            try
            {
                // __result is the chance the native method computed for this hash. It is taken by
                // value, so this postfix reads it and cannot change it.
                ForgeOracleClientPlugin.Runtime?.ObserveRoll(__instance, hash, __result);
            }
            catch (Exception ex)
            {
                ForgeOracleClientPlugin.ReportError("GetItemUpgradeChance postfix", ex);
            }
        }
    }
}
