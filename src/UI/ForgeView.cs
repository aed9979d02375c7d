/*
 * Owns the compact status line and the detail panel for one InventoryGui at a time and renders a
 * ViewModel into both. Render rebuilds the panel when the GUI instance changes or the panel was
 * destroyed, plays a warning sound on entering the Destroyed status and then applies the model.
 * Hide and Forget clear the stored model, Forget only for its owning GUI, and Destroy also removes
 * the panel object.
 */
using System;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Plugin.Configuration;
using ForgeOracle.Plugin.Localization;
using UnityEngine;

namespace ForgeOracle.Plugin.UI;

internal sealed class ForgeView
{
    private readonly PluginConfig _cfg;
    private readonly Localizer _loc;
    private readonly CompactLine _compact = new();

    /// <summary>
    /// The GUI the panel was built for; a different instance passed to Render causes a rebuild.
    /// </summary>
    private InventoryGui? _owner;
    private DetailPanel? _panel;
    private ViewModel? _model;

    public ForgeView(PluginConfig cfg, Localizer loc)
    {
        _cfg = cfg;
        _loc = loc;
    }

    public void Render(InventoryGui gui, ViewModel model)
    {
        EnsureBuilt(gui);
        // Runs before _model is replaced because it compares the new status with the previous
        // model's.
        PlayWarningSound(gui, model);
        _model = model;

        _compact.Apply(model, gui, _cfg.ShowCompact.Value, _cfg.UiScale.Value);

        // The enum name selects the tooltip key, for example "tooltip.RepeatedAttempts".
        var mode = _cfg.Forecast.Value.ToString();
        // EnsureBuilt has just assigned _panel, so it is not null here.
        _panel!.Apply(model, _cfg,
            _loc.Get("panel.title"),
            _loc.Get(_cfg.ExpandedLayout.Value ? "panel.collapse" : "panel.expand"),
            _loc.Get("panel.mode"),
            _loc.Get("tooltip." + mode));
    }

    public void Hide()
    {
        _compact.Clear();
        _panel?.SetVisible(false);
        _model = null;
    }

    public void Decorate(InventoryGui gui) => _compact.Decorate(gui);

    public void Forget(InventoryGui gui)
    {
        // Only the owning GUI clears state; references are dropped without calling Destroy on the
        // panel.
        if (ReferenceEquals(gui, _owner))
        {
            _owner = null;
            _compact.Clear();
            _panel = null;
            _model = null;
        }
    }

    public void Destroy()
    {
        _compact.Clear();
        _panel?.Destroy();
        _owner = null;
        _panel = null;
    }

    private void EnsureBuilt(InventoryGui gui)
    {
        // No rebuild happens when the GUI is the same and the panel's root still exists.
        if (ReferenceEquals(gui, _owner) && _panel is { Alive: true }) return;

        Destroy();
        _owner = gui;
        // The mode toggle moves Progression to RepeatedAttempts, and moves any other value to
        // Progression.
        _panel = DetailPanel.Create(gui, _cfg,
            () => _cfg.ExpandedLayout.Value = !_cfg.ExpandedLayout.Value,
            () => _cfg.Forecast.Value = _cfg.Forecast.Value == ForecastMode.Progression
                ? ForecastMode.RepeatedAttempts : ForecastMode.Progression);
    }

    private void PlayWarningSound(InventoryGui gui, ViewModel model)
    {
        // Plays only on a transition into Destroyed. After Hide, _model is null, so showing a
        // destroyed state again plays the sound again.
        var enteringDestroyed = model.Status == PredictionStatus.Destroyed
                                 && (_model == null || _model.Status != PredictionStatus.Destroyed);
        if (!_cfg.EnableSounds.Value || !enteringDestroyed) return;

        // Reuses the craft button's sound prefab; no sound plays when the button has no ButtonSfx
        // or prefab.
        var prefab = gui.m_craftButton.GetComponent<ButtonSfx>()?.m_sfxPrefab;
        if (prefab != null) UnityEngine.Object.Instantiate(prefab);
    }
}
