/*
 * Binds every plugin setting to a BepInEx config file, under four numbered sections. The
 * constructor binds the general entries directly and then calls the display, panel and safety
 * helpers, so every entry exists once construction finishes. A SettingChanged handler raises
 * Version whenever any entry changes, which lets consumers notice changes by comparing one
 * integer. Reload rereads the file, ResetPanel puts the panel back at its anchor, and ClampedCount
 * keeps the prediction count between 1 and 20.
 */
using System;
using BepInEx.Configuration;
using ForgeOracle.Plugin.UI;
using UnityEngine;

namespace ForgeOracle.Plugin.Configuration
{
    /// <summary>Typed config bindings in BepInEx sections.</summary>
    internal sealed class PluginConfig
    {
        /// <summary>
        /// Kept only so Reload can reread the same file.
        /// </summary>
        private readonly ConfigFile _file;

        public PluginConfig(ConfigFile file)
        {
            _file = file;

            // The numeric prefixes on section names keep the sections in the intended order when
            // they are sorted by name.
            Enabled = file.Bind("1 - General", "Enabled", true, "Show Forge of Potential predictions.");
            Language = file.Bind("1 - General", "Language", LanguageOption.Auto,
                "Interface language. Auto follows the game language (English or Spanish, else English).");
            RefreshOnStateChanges = file.Bind("1 - General", "RefreshOnStateChanges", true,
                "Recompute automatically after an upgrade attempt. When off, the prediction is cleared after each "
                + "attempt until the selection changes or 'forgeoracle refresh' is run.");
            DebugLogging = file.Bind("1 - General", "DebugLogging", false, "Log every recomputation.");
            ToggleHotkey = file.Bind("1 - General", "ToggleHotkey", new KeyboardShortcut(KeyCode.F8),
                "Shows or hides the detailed panel while the forge is open.");

            // These helpers assign the properties that have private setters, so they must run
            // inside the constructor before anything reads those properties.
            BindDisplay(file);
            BindPanel(file);
            BindSafety(file);

            // Callers can store a Version value and re-render when it differs, so they do not need
            // to subscribe to each entry.
            file.SettingChanged += (_, __) => Version++;
        }

        /// <summary>Incremented on any config change so panels can re-render.</summary>
        public int Version { get; private set; }

        public ConfigEntry<bool> Enabled { get; }
        public ConfigEntry<LanguageOption> Language { get; }
        public ConfigEntry<bool> RefreshOnStateChanges { get; }
        public ConfigEntry<bool> DebugLogging { get; }
        public ConfigEntry<KeyboardShortcut> ToggleHotkey { get; }

        /// <summary>
        /// The private setters allow assignment only from the Bind helpers inside this class.
        /// </summary>
        public ConfigEntry<bool> ShowCompact { get; private set; }
        public ConfigEntry<bool> ShowConfidence { get; private set; }
        public ConfigEntry<bool> ShowExactRoll { get; private set; }
        public ConfigEntry<bool> ShowPrefabId { get; private set; }
        public ConfigEntry<bool> ShowSeedTransitions { get; private set; }
        public ConfigEntry<bool> EnableTooltips { get; private set; }
        public ConfigEntry<bool> ColorblindPalette { get; private set; }
        public ConfigEntry<bool> HideWhenUnverified { get; private set; }

        public ConfigEntry<bool> ShowDetailPanel { get; private set; }
        public ConfigEntry<bool> ExpandedLayout { get; private set; }
        public ConfigEntry<int> PredictionCount { get; private set; }
        public ConfigEntry<ForecastMode> Forecast { get; private set; }
        public ConfigEntry<float> PanelOpacity { get; private set; }
        public ConfigEntry<float> UiScale { get; private set; }
        public ConfigEntry<PanelSide> Side { get; private set; }
        public ConfigEntry<bool> Draggable { get; private set; }
        public ConfigEntry<Vector2> PanelOffset { get; private set; }
        public ConfigEntry<bool> ResetPanelPosition { get; private set; }

        public ConfigEntry<bool> ConfirmDestruction { get; private set; }
        public ConfigEntry<bool> EnableSounds { get; private set; }
        public ConfigEntry<bool> RngSelfTest { get; private set; }
        public ConfigEntry<bool> ValidationLog { get; private set; }

        public void Reload()
        {
            // Rereads the file on disk into the existing entries. Any values that change raise
            // SettingChanged and so advance Version.
            _file.Reload();
        }

        public void ResetPanel()
        {
            // Zeroing the offset returns the panel to its anchor. Clearing the flag lets the reset
            // request read false again so it can be triggered once more.
            PanelOffset.Value = Vector2.zero;
            ResetPanelPosition.Value = false;
        }

        private void BindDisplay(ConfigFile file)
        {
            ShowCompact = file.Bind("2 - Display", "ShowCompactPrediction", true,
                "Show the one-line prediction next to the upgrade button.");
            ShowConfidence = file.Bind("2 - Display", "ShowConfidence", true,
                "Show VERIFIED / UNVERIFIED next to the prediction.");
            ShowExactRoll = file.Bind("2 - Display", "ShowExactRoll", false,
                "Show the exact roll and threshold values.");
            ShowPrefabId = file.Bind("2 - Display", "ShowInternalPrefabId", false,
                "Show the internal prefab name used by the algorithm.");
            ShowSeedTransitions = file.Bind("2 - Display", "ShowSeedTransitions", false,
                "Advanced: show seed -> next seed for each row.");
            EnableTooltips = file.Bind("2 - Display", "EnableTooltips", true,
                "Explain the forecast modes in tooltips.");
            ColorblindPalette = file.Bind("2 - Display", "ColorblindPalette", false,
                "Use a blue / orange palette instead of green / red.");
            HideWhenUnverified = file.Bind("2 - Display", "HideWhenUnverified", false,
                "Show PREDICTION UNAVAILABLE instead of an unverified prediction.");
        }

        private void BindPanel(ConfigFile file)
        {
            ShowDetailPanel = file.Bind("3 - Detailed panel", "ShowDetailedPanel", false,
                "Show the detailed Forge Oracle panel.");
            ExpandedLayout = file.Bind("3 - Detailed panel", "ExpandedLayout", true,
                "Show the forecast table inside the panel.");
            // The AcceptableValueRange limits the values BepInEx accepts. ClampedCount applies the
            // same 1 to 20 limit again in code.
            PredictionCount = file.Bind("3 - Detailed panel", "PredictionCount", 5,
                new ConfigDescription("Forecast rows (3, 5, 10 or 20 are typical).", new AcceptableValueRange<int>(1, 20)));
            Forecast = file.Bind("3 - Detailed panel", "ForecastMode", ForecastMode.RepeatedAttempts,
                "Which forecast table to show.");
            // Opacity is limited to 0.2 to 1, so the panel background never becomes fully
            // transparent.
            PanelOpacity = file.Bind("3 - Detailed panel", "PanelOpacity", 0.9f,
                new ConfigDescription("Background opacity of the panel.", new AcceptableValueRange<float>(0.2f, 1f)));
            UiScale = file.Bind("3 - Detailed panel", "UiScale", 1f,
                new ConfigDescription("Scale of the compact line and the panel.", new AcceptableValueRange<float>(0.5f, 2f)));
            Side = file.Bind("3 - Detailed panel", "Anchor", PanelSide.Auto,
                "Which side of the crafting panel the panel attaches to.");
            Draggable = file.Bind("3 - Detailed panel", "Draggable", true,
                "Allow dragging the panel by its title.");
            // Vector2.zero means the panel sits exactly at its anchor, which is also the value
            // ResetPanel writes.
            PanelOffset = file.Bind("3 - Detailed panel", "PanelOffset", Vector2.zero,
                "Panel offset from its anchor, saved after dragging.");
            ResetPanelPosition = file.Bind("3 - Detailed panel", "ResetPanelPosition", false,
                "Set to true to move the panel back to its anchor.");
        }

        private void BindSafety(ConfigFile file)
        {
            ConfirmDestruction = file.Bind("4 - Safety and diagnostics", "ConfirmPredictedDestruction", false,
                "Ask for a second click when the next attempt is predicted to destroy the item. This only delays "
                + "the click locally; it never changes the outcome.");
            EnableSounds = file.Bind("4 - Safety and diagnostics", "EnableSounds", false,
                "Play the UI click sound when a destruction is predicted.");
            RngSelfTest = file.Bind("4 - Safety and diagnostics", "RngSelfTest", true,
                "At startup, compare the private RNG copy with Unity's (the Unity RNG state is saved and restored). "
                + "Predictions are only VERIFIED when this passes.");
            ValidationLog = file.Bind("4 - Safety and diagnostics", "ValidationLog", true,
                "After each real attempt, log the predicted and the observed outcome side by side.");
        }

        /// <summary>Clamped prediction count.</summary>
        public int ClampedCount => Math.Max(1, Math.Min(20, PredictionCount.Value));
    }

    /// <summary>The interface language; Auto follows the game's.</summary>
    internal enum LanguageOption
    {
        /// <summary>
        /// Auto is the first member, so it is the default enum value.
        /// </summary>
        Auto,
        English,
        Spanish,
    }
}
