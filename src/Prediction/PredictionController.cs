/*
 * Keeps the prediction panel in step with the crafting screen. On each InventoryGui.UpdateRecipe
 * call it refreshes the language and reads a cheap SelectionKey. Only when that key differs from
 * the stored one does it ask the pipeline for a new prediction and turn it into a view model for
 * ForgeView. Invalidate and Refresh bump a generation counter that is part of the key, which
 * forces the next update to rebuild. A stale flag, set after an attempt when automatic refresh is
 * off, shows a stale notice instead of a new prediction until Refresh or a change of recipe clears
 * it. Current and CurrentSelection expose the last result, which ConfirmationGuard reads.
 */
using BepInEx.Logging;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin.Compatibility;
using ForgeOracle.Plugin.Configuration;
using ForgeOracle.Plugin.Diagnostics;
using ForgeOracle.Plugin.Game;
using ForgeOracle.Plugin.Localization;
using ForgeOracle.Plugin.UI;
using System;
using System.Runtime.CompilerServices;

namespace ForgeOracle.Plugin.Prediction
{
    /// <summary>
    /// Holds the current prediction for the selected recipe. The key is cheap; the prediction and
    /// the view model are rebuilt only when the selection, the generation, the configuration or the
    /// language changes, never per frame.
    /// </summary>
    internal sealed class PredictionController
    {
        private readonly PluginConfig _cfg;
        private readonly Localizer _loc;
        private readonly PredictionPipeline _pipeline;
        private readonly ForgeView _view;
        private readonly ViewModelBuilder _builder;
        private readonly Func<RngSelfTestResult> _rng;
        private readonly ManualLogSource _log;
        /// <summary>
        /// Last key the panel was built for. It is default at start and after Hide, so the next
        /// update with a real selection normally compares unequal and rebuilds.
        /// </summary>
        private SelectionKey _key;
        /// <summary>
        /// Only ever incremented. Its value matters only through key equality, so each bump makes
        /// the stored key out of date.
        /// </summary>
        private int _generation;
        /// <summary>
        /// True when an attempt has happened with automatic refresh off, so the shown prediction
        /// may no longer match the item.
        /// </summary>
        private bool _stale;

        public PredictionController(PluginConfig cfg, Localizer loc, PredictionPipeline pipeline,
            Func<RngSelfTestResult> rng, ManualLogSource log)
        {
            _cfg = cfg;
            _loc = loc;
            _pipeline = pipeline;
            _rng = rng;
            _log = log;
            _view = new ForgeView(cfg, loc);
            _builder = new ViewModelBuilder(cfg, loc);
        }

        public PredictionResult? Current { get; private set; }

        public ForgeSelection? CurrentSelection { get; private set; }

        public PredictionPipeline Pipeline => _pipeline;

        /// <summary>
        /// Every call forces a rebuild through the generation. Only an attempt with
        /// RefreshOnStateChanges off also marks the panel stale: afterAttempt true with the option
        /// false sets _stale, while the option true only bumps the generation. The |= never clears
        /// a flag that is already set.
        /// </summary>
        public void Invalidate(bool afterAttempt)
        {
            _generation++;
            _stale |= afterAttempt && !_cfg.RefreshOnStateChanges.Value;
        }

        public void Refresh()
        {
            // Clearing the flag before bumping the generation makes the next update compute a real
            // prediction instead of the stale notice.
            _stale = false;
            _generation++;
        }

        public void OnUpdateRecipe(InventoryGui gui, Player player)
        {
            // Runs first so that a language change bumps _loc.Version, which goes into the key
            // read below.
            _loc.Refresh();

            // With the plugin off or no upgrader for the player, the panel is hidden and the
            // stored key is reset.
            if (!_cfg.Enabled.Value || ForgeSelection.CurrentUpgrader(player) == null)
            {
                Hide();
                return;
            }

            // Works before selection; a plugin toggle key must never require opening the panel.
            if (_cfg.ToggleHotkey.Value.IsDown())
            {
                // Each press flips the detail-panel setting, whether or not a recipe is selected.
                _cfg.ShowDetailPanel.Value = !_cfg.ShowDetailPanel.Value;
            }

            var key = SelectionKey.Read(gui, player, _generation, _cfg.Version, _loc.Version);
            if (!key.Equals(_key))
            {
                // The stale flag survives a key change only while recipe and player stay the same.
                // For example, stale after an attempt, then selecting another recipe makes
                // SameRecipe false, _stale becomes false, and the new selection gets a real
                // prediction.
                _stale &= key.SameRecipe(_key);
                _key = key;
                Recompute(gui, player);
            }

            // Decoration runs on every update, even when nothing was recomputed.
            _view.Decorate(gui);
        }

        public void Hide()
        {
            _view.Hide();
            // Resetting the key stops the next visible update from matching the key of the hidden
            // panel.
            _key = default;
        }

        public void OnGuiDestroyed(InventoryGui gui) => _view.Forget(gui);

        public void Unload() => _view.Destroy();

        private void Recompute(InventoryGui gui, Player player)
        {
            var state = ForgeSelection.FromGui(gui, player, out var selection);
            CurrentSelection = selection;

            // No selection clears Current, so ConfirmationGuard finds no predicted destruction to
            // confirm.
            if (state == SelectionState.NoSelection)
            {
                Current = null;
                _view.Hide();
                return;
            }

            // The stale path does not call the pipeline and leaves Current as it was.
            var model = _stale
                ? _builder.Stale(selection)
                : BuildModel(state, selection);

            _view.Render(gui, model);
        }

        private ViewModel BuildModel(SelectionState state, ForgeSelection? selection)
        {
            // Only a Ready state with a selection is predicted. Any other state that reaches here
            // is reported as a missing upgrader resource.
            var result = state == SelectionState.Ready && selection != null
                ? Predict(selection)
                : _pipeline.Unknown(UnknownReason.NoUpgraderResource);

            Current = result;
            // The note key comes from the environment of the last pipeline run. That may be an
            // earlier prediction when this call did not run the pipeline.
            string? noteKey = _pipeline.LastEnvironment?.Resolver.ForecastNoteKey;
            return _builder.Build(result, selection, noteKey, _rng());
        }

        private PredictionResult Predict(ForgeSelection selection)
        {
            try
            {
                var result = _pipeline.Predict(selection, _cfg.ClampedCount);
                LogResult(selection, result);
                return result;
            }
            catch (Exception ex)
            {
                _log.LogError($"Prediction failed for {selection.Recipe.m_item?.name}: {ex}");
                // Any exception becomes a ProviderError result, so the panel shows a reason
                // instead of the patch reporting a failure.
                return _pipeline.Unknown(UnknownReason.ProviderError, ex.Message);
            }
        }

        private void LogResult(ForgeSelection selection, PredictionResult result)
        {
            // Provider errors are logged as errors even when DebugLogging is off.
            if (result.Reason == UnknownReason.ProviderError)
            {
                _log.LogError($"Provider {result.ProviderId} failed: {result.Error}");
                return;
            }

            if (_cfg.DebugLogging.Value)
            {
                // The R specifier writes the roll so that it round-trips exactly.
                _log.LogInfo($"Predicted {selection.Recipe.m_item!.name} +{selection.TargetQuality}: " +
                    $"{result.Status} ({result.Confidence}, {result.ProviderId}, roll {result.Next?.Roll.Roll:R})");
            }
        }
    }

    /// <summary>
    /// Identifies what the panel was last built for: the recipe and player instance IDs, the item
    /// object's identity hash and quality, and the generation, configuration and language versions.
    /// Two keys are equal only when all seven fields match.
    /// </summary>
    internal readonly struct SelectionKey : IEquatable<SelectionKey>
    {
        private readonly int _recipe;
        private readonly int _item;
        private readonly int _quality;
        private readonly int _player;
        private readonly int _generation;
        private readonly int _config;
        private readonly int _language;

        private SelectionKey(int recipe, int item, int quality, int player, int generation, int config, int language)
        {
            _recipe = recipe;
            _item = item;
            _quality = quality;
            _player = player;
            _generation = generation;
            _config = config;
            _language = language;
        }

        public static SelectionKey Read(InventoryGui gui, Player player, int generation, int config, int language)
        {
            var recipe = gui.m_selectedRecipe.Recipe;
            var item = gui.m_selectedRecipe.ItemData;

            // A missing recipe or item maps to 0 and a missing item's quality to -1, so having
            // nothing selected gives a fixed key. RuntimeHelpers.GetHashCode ignores any
            // overridden hash and identifies the item object itself.
            return new SelectionKey(
                recipe != null ? recipe.GetInstanceID() : 0,
                item != null ? RuntimeHelpers.GetHashCode(item) : 0,
                item != null ? item.m_quality : -1,
                player.GetInstanceID(),
                generation,
                config,
                language);
        }

        /// <summary>
        /// Compares only recipe and player. It decides whether a stale flag survives a key change.
        /// </summary>
        public bool SameRecipe(SelectionKey other)
        {
            return _recipe == other._recipe && _player == other._player;
        }

        public bool Equals(SelectionKey other)
        {
            return SameRecipe(other)
                && _item == other._item
                && _quality == other._quality
                && _generation == other._generation
                && _config == other._config
                && _language == other._language;
        }

        public override bool Equals(object obj) => obj is SelectionKey other && Equals(other);

        /// <summary>
        /// Mixes a subset of the fields Equals compares, so equal keys always hash equally.
        /// </summary>
        public override int GetHashCode() => _recipe ^ (_item * 397) ^ _generation;
    }
}
