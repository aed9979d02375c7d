/*
 * Turns prediction results into what the forge panel shows. Glyphs picks status marks the font can
 * draw. ViewModelBuilder produces one of three models: a known-outcome model with a compact label,
 * colour, detail text and an optional forecast table; an unavailable model that explains why; or a
 * stale notice. Every visible string is fetched from the localizer by key, several keys are built
 * from enum names, and numbers use the invariant culture. Configuration flags decide which lines
 * appear.
 */
using BepInEx.Configuration;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin.Configuration;
using ForgeOracle.Plugin.Diagnostics;
using ForgeOracle.Plugin.Game;
using ForgeOracle.Plugin.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace ForgeOracle.Plugin.UI
{
    internal static class Glyphs
    {
        private const string Symbols = "▲✖▼■";

        public static GlyphSet Detect(TMP_FontAsset font)
        {
            // Symbols are used only when the font, including its fallbacks, already holds all four
            // characters. The check adds no missing characters, and a null font or any gap falls
            // back to the Latin marks.
            return font != null && font.HasCharacters(Symbols, out uint[] _, true, false)
                ? GlyphSet.Symbols
                : GlyphSet.Latin;
        }

        public static string For(PredictionStatus status, GlyphSet set)
        {
            bool symbols = set == GlyphSet.Symbols;

            // Any status outside the four listed, such as Unknown, shows "?" in both sets.
            return status switch
            {
                PredictionStatus.Success => symbols ? "▲" : "»",
                PredictionStatus.Destroyed => symbols ? "✖" : "×",
                PredictionStatus.LevelLoss => symbols ? "▼" : "«",
                PredictionStatus.NoChange => symbols ? "■" : "=",
                _ => "?",
            };
        }
    }

    /// <summary>
    /// Result and configuration become texts and colors here, never earlier. The localizer is read
    /// fresh on every refresh, so a language picker change needs no plugin reload.
    /// </summary>
    internal sealed class ViewModelBuilder
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly PluginConfig _cfg;
        private readonly Localizer _loc;

        public ViewModelBuilder(PluginConfig cfg, Localizer loc)
        {
            _cfg = cfg;
            _loc = loc;
        }

        public ViewModel Build(PredictionResult result, ForgeSelection selection, string? forecastNoteKey, RngSelfTestResult rng)
        {
            // With the option on, every confidence below Verified is hidden, even when the
            // roll itself is known.
            bool hidden = _cfg.HideWhenUnverified.Value
                && result.Confidence != PredictionConfidence.Verified;

            // A result is shown as unavailable when it is not known, is hidden by the option, or
            // has no next attempt.
            if (!result.IsKnown || hidden || result.Next == null)
            {
                // Hiding takes precedence when choosing the reason. Otherwise the reason key is
                // "reason." plus the enum name of result.Reason.
                string reason = hidden
                    ? _loc.Format("warn.unverified", ConfidenceText(result.Confidence))
                    : _loc.Get("reason." + result.Reason);
                return Unavailable(result, selection, reason);
            }

            var next = result.Next;
            string key = CompactKey(next);
            string color = Palette.For(next.Status, _cfg.ColorblindPalette.Value);
            string detail = string.Join("\n", KnownLines(result, next, selection, rng));

            // CompactNote stays empty unless ShowConfidence is on.
            return new ViewModel(next.Status, key, color, detail, Forecast(result, forecastNoteKey))
            {
                Icon = selection?.Item.GetIcon(),
                CompactNote = _cfg.ShowConfidence.Value ? ConfidenceText(result.Confidence) : string.Empty,
            };
        }

        public ViewModel Stale(ForgeSelection? selection)
        {
            string key = _loc.Get("compact.unavailable");
            // The blank line separates the header from the stale reason. The stale notice always
            // uses the standard, non-colorblind palette.
            string detail = Header(selection) + "\n\n" + _loc.Get("reason.Stale");
            string color = Palette.For(PredictionStatus.Unknown, false);

            return new ViewModel(PredictionStatus.Unknown, key, color, detail, string.Empty);
        }

        private ViewModel Unavailable(PredictionResult result, ForgeSelection? selection, string reason)
        {
            // Only ModifiedAlgorithm gets the "modified" label. Every other reason shares "unavailable".
            string labelKey = result.Reason == UnknownReason.ModifiedAlgorithm
                ? "compact.modified"
                : "compact.unavailable";
            var lines = new List<string>
            {
                Header(selection),
                string.Empty,
                reason,
            };

            // The provider name is listed even when nothing could be predicted.
            lines.Add(_loc.Format("panel.provider", result.ProviderName));
            AddIssues(lines, result.Issues, IssueSeverity.Warning);

            string color = Palette.For(PredictionStatus.Unknown, false);
            return new ViewModel(PredictionStatus.Unknown, _loc.Get(labelKey), color, string.Join("\n", lines), "")
            {
                Icon = selection?.Item.GetIcon(),
            };
        }

        private List<string> KnownLines(PredictionResult result, AttemptForecast next,
            ForgeSelection selection, RngSelfTestResult rng)
        {
            var lines = new List<string>
            {
                Header(selection),
                string.Empty,
                "<b>" + _loc.Get("panel.next") + "</b>",
            };

            string color = Palette.For(next.Status, _cfg.ColorblindPalette.Value);
            lines.Add("<color=" + color + "><b>" + Outcome(next) + "</b></color>");

            // The exact-roll lines need resolved rules. Without rules they are left out even with
            // the option on.
            if (_cfg.ShowExactRoll.Value && result.Rules != null)
            {
                // Six decimals in the invariant culture, so roll and threshold always use a dot
                // and line up digit for digit.
                lines.Add(_loc.Format("panel.roll", next.Roll.Roll.ToString("0.000000", Invariant)));
                lines.Add(_loc.Format("panel.threshold", result.Rules.SuccessChance.ToString("0.000000", Invariant)));
                lines.Add(BreakLine(result.Rules));
            }

            if (_cfg.ShowConfidence.Value)
            {
                lines.Add(_loc.Format("panel.confidence", ConfidenceText(result.Confidence)));
            }

            lines.Add(_loc.Format("panel.provider", result.ProviderName));
            // The seed-origin key is built from the enum name of next.SeedOrigin.
            lines.Add("<color=" + Palette.Muted + ">" + _loc.Get("panel.seed." + next.SeedOrigin) + "</color>");

            // The warning appears whenever Passed is false; unlike in the pipeline, Ran is not
            // checked here.
            if (!rng.Passed)
            {
                lines.Add("<color=" + Palette.Warning + ">! " + _loc.Format("warn.unverified", _loc.Get("warn.rng")) + "</color>");
            }

            AddIssues(lines, result.Issues, IssueSeverity.Warning);
            return lines;
        }

        private string Forecast(PredictionResult result, string? noteKey)
        {
            // The forecast table appears only in the expanded layout and for a result that has a
            // next attempt.
            if (!_cfg.ExpandedLayout.Value || result.Next == null)
            {
                return string.Empty;
            }

            ForecastMode mode = _cfg.Forecast.Value;
            // Progression mode takes the Progression rows and any other mode the RepeatedAttempts
            // rows. The title key is built from the mode name and receives the target quality.
            var rows = mode == ForecastMode.Progression ? result.Progression : result.RepeatedAttempts;
            string title = _loc.Format("panel.forecast." + mode, result.Next.TargetQuality);

            var lines = new List<string> { "<b>" + title + "</b>" };
            foreach (var row in rows)
            {
                lines.Add(Row(row));
            }

            // The resolver's note, when there is one, closes the table in small muted text.
            if (noteKey != null)
            {
                lines.Add("<color=" + Palette.Muted + "><size=85%>" + _loc.Get(noteKey) + "</size></color>");
            }

            return string.Join("\n", lines);
        }

        private string Row(AttemptForecast row)
        {
            string color = Palette.For(row.Status, _cfg.ColorblindPalette.Value);
            // Index is zero-based and {0,2} pads to two characters. Example: Index 0 with
            // TargetQuality 4 gives " 1. +4" followed by the outcome, so rows up to 99 line up.
            string text = string.Format("{0,2}. +{1}  <color={2}>{3}</color>",
                row.Index + 1, row.TargetQuality, color, Outcome(row));

            if (_cfg.ShowExactRoll.Value)
            {
                // Rows show four decimals, against six in the detail panel.
                text += "  " + row.Roll.Roll.ToString("0.0000", Invariant);
            }
            if (_cfg.ShowSeedTransitions.Value)
            {
                // Shows the seed used for this roll and the seed that follows it.
                text += string.Format("  <color={0}>{1} → {2}</color>", Palette.Muted, row.Roll.Seed, row.Roll.NextSeed);
            }
            if (!row.Conditional)
            {
                return text;
            }

            // A conditional row is wrapped whole in muted italics, with a localized suffix.
            return "<color=" + Palette.Muted + "><i>" + text + " (" + _loc.Get("panel.forecast.conditional") + ")</i></color>";
        }

        private string Header(ForgeSelection? selection)
        {
            if (selection == null)
            {
                return "<b>" + _loc.Get("panel.title") + "</b>";
            }

            // The item name is localized by the game's own localizer, not the plugin's.
            string name = global::Localization.instance.Localize(selection.Item.m_shared.m_name);
            string target = _loc.Format("panel.target", selection.TargetQuality);
            string line = string.Format("<b>{0} +{1}</b>\n{2}", name, selection.CurrentQuality, target);

            if (_cfg.ShowPrefabId.Value)
            {
                // Shows the name of the recipe's prefab GameObject in small muted text.
                string prefab = selection.Recipe.m_item!.gameObject.name;
                line += "\n<color=" + Palette.Muted + "><size=85%>" + prefab + "</size></color>";
            }

            return line;
        }

        private string BreakLine(UpgradeRules rules)
        {
            // A failure classifier replaces the numeric break chance with its own description.
            if (rules.Failure.Classifier != null)
            {
                return "<color=" + Palette.Muted + ">" + rules.Failure.Description + "</color>";
            }

            return _loc.Format("panel.break", rules.BreakChance.ToString("0.000000", Invariant));
        }

        private void AddIssues(List<string> lines, IReadOnlyList<CompatibilityIssue> issues, IssueSeverity minimum)
        {
            foreach (var issue in issues)
            {
                // Severities are compared in enum order, so the minimum and every value after it
                // pass.
                if (issue.Severity >= minimum)
                {
                    lines.Add("<color=" + Palette.Warning + "><size=85%>! " + issue.Detail + "</size></color>");
                }
            }
        }

        private string CompactKey(AttemptForecast next)
        {
            // Unknown falls through to the no-change label here, while Outcome gives Unknown its
            // own text.
            return next.Status switch
            {
                PredictionStatus.Success => _loc.Get("compact.success"),
                PredictionStatus.Destroyed => _loc.Get("compact.destroyed"),
                PredictionStatus.LevelLoss => _loc.Format("compact.levelloss", next.LevelsLost),
                _ => _loc.Get("compact.nochange"),
            };
        }

        private string Outcome(AttemptForecast row)
        {
            // LevelsLost fills the placeholder in the level-loss text.
            return row.Status switch
            {
                PredictionStatus.Success => _loc.Get("outcome.success"),
                PredictionStatus.Destroyed => _loc.Get("outcome.destroyed"),
                PredictionStatus.LevelLoss => _loc.Format("outcome.levelloss", row.LevelsLost),
                PredictionStatus.NoChange => _loc.Get("outcome.nochange"),
                _ => _loc.Get("outcome.unknown"),
            };
        }

        /// <summary>
        /// The key is built from the enum name, such as "confidence.Verified".
        /// </summary>
        private string ConfidenceText(PredictionConfidence confidence) => _loc.Get("confidence." + confidence);
    }
}
