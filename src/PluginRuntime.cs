/*
 * Builds the plugin's long-lived services in dependency order and relays crafting-attempt events
 * to the recorder and the prediction controller. The pipeline and controller receive a delegate
 * that reads the Rng property on each call, so a new self-test result assigned later reaches them
 * without rebuilding anything.
 */
using BepInEx.Logging;
using ForgeOracle.Plugin.Configuration;
using ForgeOracle.Plugin.Diagnostics;
using ForgeOracle.Plugin.Localization;
using ForgeOracle.Plugin.Prediction;
using UnityEngine;

namespace ForgeOracle.Plugin;

/// <summary>
/// Composition root. Owns the configuration, the localization registry, the
/// prediction pipeline and controller, the confirmation guard and the attempt
/// recorder, all created once at plugin load.
/// </summary>
internal sealed class PluginRuntime
{
    public PluginRuntime(PluginConfig config, RngSelfTestResult rng, string harmonyId,
        ManualLogSource log)
    {
        Config = config;
        Rng = rng;
        // Localizer is created first because the controller and the confirmation guard both take
        // it, and the controller must exist before the guard.
        Localizer = new Localizer(config);
        Pipeline = new PredictionPipeline(harmonyId, () => Rng);
        Controller = new PredictionController(config, Localizer, Pipeline, () => Rng, log);
        Confirmation = new ConfirmationGuard(config, Localizer, Controller);
        Recorder = new AttemptRecorder(log);
    }

    public PluginConfig Config { get; }
    /// <summary>
    /// Settable on purpose: the delegates passed at construction read this property each time
    /// instead of capturing the value the constructor received.
    /// </summary>
    public RngSelfTestResult Rng { get; set; }
    public Localizer Localizer { get; }
    public PredictionPipeline Pipeline { get; }
    public PredictionController Controller { get; }
    public ConfirmationGuard Confirmation { get; }
    public AttemptRecorder Recorder { get; }

    public void BeginAttempt(InventoryGui gui, Player player)
    {
        // Recording starts only when the validation log option is on, while ObserveRoll and
        // EndAttempt call the recorder without this check.
        if (Config.ValidationLog.Value) Recorder.Begin(gui, player, Pipeline);
    }

    public void ObserveRoll(Player player, int hash, float roll)
    {
        Recorder.OnRoll(player, hash, roll);
        // Each observed roll and each attempt end marks the current prediction stale so the
        // controller recomputes it after the attempt.
        Controller.Invalidate(afterAttempt: true);
    }

    public void EndAttempt(Player player)
    {
        Recorder.End(player);
        Controller.Invalidate(afterAttempt: true);
    }
}
