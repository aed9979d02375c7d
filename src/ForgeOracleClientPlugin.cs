/*
 * Loads the mod on game clients only and stays idle in headless processes. On load it reads the
 * configuration, runs the RNG self-test when enabled, builds the shared PluginRuntime and then
 * applies the Harmony patches and console commands. Unloading reverses this by removing the
 * patches and unloading the prediction controller.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using ForgeOracle.Plugin.Configuration;
using ForgeOracle.Plugin.Diagnostics;
using ForgeOracle.Plugin.Localization;
using ForgeOracle.Plugin.Patches;
using ForgeOracle.Plugin.Prediction;
using HarmonyLib;
using UnityEngine;

namespace ForgeOracle.Plugin;

[BepInPlugin(Guid, Name, Version)]
public sealed class ForgeOracleClientPlugin : BaseUnityPlugin
{
    public const string Guid = "velnovex.valheim.forgeoracleclient";
    public const string Name = "ForgeOracleClient";
    public const string Version = "1.0.0";

    private static ManualLogSource _log = null!;
    /// <summary>
    /// Keys are the site string joined directly to the exception's full type name, so a second
    /// failure of the same type at the same site is not logged again; nothing in this class clears
    /// the set.
    /// </summary>
    private static readonly HashSet<string> Reported = new();

    private Harmony _harmony = null!;

    /// <summary>
    /// Stays null in a headless process because Awake returns before assigning it, and OnDestroy
    /// sets it back to null.
    /// </summary>
    internal static PluginRuntime Runtime { get; private set; } = null!;

    internal static void ReportError(string site, System.Exception ex)
    {
        // Example: site "Render" with a NullReferenceException gives the key
        // "RenderSystem.NullReferenceException"; a repeat makes Add return false and the method
        // exits.
        if (!Reported.Add(site + ex.GetType().FullName)) return;
        // The key is recorded before this line, so an error reported before Awake sets _log is
        // lost and is also never logged later.
        _log?.LogError($"{site}: {ex}");
    }

    private void Awake()
    {
        _log = Logger;

        // Returning here leaves _harmony and Runtime unset, which is why OnDestroy uses
        // null-conditional calls.
        if (Application.isBatchMode)
        {
            Logger.LogInfo("Headless (server) process: Forge Oracle is client-only and stays idle.");
            return;
        }

        var config = new PluginConfig(Config);
        // When the test is disabled the Skipped result is used, and LogSelfTest treats a test that
        // did not run as informational.
        var rng = config.RngSelfTest.Value ? RngSelfTest.Run() : RngSelfTestResult.Skipped;
        LogSelfTest(rng);

        // Runtime is assigned before any patch is applied or console command registered, so both
        // find it already built.
        Runtime = new PluginRuntime(config, rng, Guid, Logger);

        // The Harmony id is the plugin Guid, and the same string is handed to PluginRuntime for
        // the prediction pipeline.
        _harmony = new Harmony(Guid);
        _harmony.PatchAll(typeof(InventoryGuiPatches));
        _harmony.PatchAll(typeof(DoCraftingObserver));
        _harmony.PatchAll(typeof(RollObserver));

        ConsoleCommands.Register(Runtime, Logger);

        Logger.LogInfo($"{Name} {Version} loaded (game {(global::Version.CurrentVersion)}).");
    }

    private void OnDestroy()
    {
        // UnpatchSelf removes only patches registered under this Harmony instance's id.
        _harmony?.UnpatchSelf();
        Runtime?.Controller.Unload();
        Runtime = null!;
    }

    private void LogSelfTest(RngSelfTestResult rng)
    {
        // Only a test that ran and failed is logged as an error; a skipped one is logged as info.
        if (rng.Passed || !rng.Ran) Logger.LogInfo($"RNG self-test: {rng}");
        else Logger.LogError($"RNG self-test FAILED, predictions are disabled: {rng}");
    }
}
