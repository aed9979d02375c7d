/*
 * Produces text lines for the diagnostic console commands: overall status, details of the selected
 * item, predictions, the resolver list and the attempt history. All public methods except Predict
 * are iterators, so game state is read while the caller enumerates the result and not when the
 * method is called. Predict builds a full list at once. Selection reads the local player and the
 * inventory GUI and returns either a ready forge selection or null with a reason. Item, Predict
 * and the status summary all use it, and each prediction goes through the runtime's pipeline.
 */
using System.Collections.Generic;
using System.Globalization;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Items;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin.Compatibility;
using ForgeOracle.Plugin.Game;

namespace ForgeOracle.Plugin.Diagnostics
{
    /// <summary>
    /// Console output for the diagnostic console commands.
    /// </summary>
    internal sealed class StatusReport
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly PluginRuntime _runtime;

        public StatusReport(PluginRuntime runtime)
        {
            _runtime = runtime;
        }

        public IEnumerable<string> Status()
        {
            // The environment is detected again on each call, so the report reflects the current
            // set of loaded plugins.
            ForgeEnvironment env = ForgeEnvironment.Detect(ForgeOracleClientPlugin.Guid);
            yield return "Forge Oracle " + ForgeOracleClientPlugin.Version + ", game " + Version.CurrentVersion;
            yield return "Enabled: " + _runtime.Config.Enabled.Value;
            yield return "RNG self-test: " + _runtime.Rng;
            yield return "Forge implementation: " + env.Provider.DisplayName + " (" + env.Provider.Id + ")";
            // The issue lines and selection lines are inserted between the header lines and the
            // attempt tally.
            foreach (string line in IssueLines(env.Issues)) yield return line;
            foreach (string line in SelectionSummary()) yield return line;
            AttemptRecorder recorder = _runtime.Recorder;
            yield return "Validated attempts this session: " + recorder.Matched + "/" + recorder.Total + " matched";
        }

        public IEnumerable<string> Item()
        {
            string why;
            ForgeSelection sel = Selection(out why);
            if (sel == null)
            {
                yield return why;
                yield break;
            }

            // The identity gives the prefab, the name token and the declared max quality. The name
            // token is shown both raw and localized.
            ItemIdentity id = sel.Identity();
            yield return "Prefab: " + id.PrefabName + " (hash " + id.PrefabHash + "), token " + id.NameToken
                         + ", name " + global::Localization.instance.Localize(id.NameToken);
            yield return "Quality " + sel.CurrentQuality + " -> " + sel.TargetQuality
                         + " (declared max " + id.MaxQuality + ")";
            // The key depends on both the item identity and the target quality, so the same item
            // reports a different key and seed at each level.
            int key = UpgradeKeys.ComputeKey(id, sel.TargetQuality);
            // The out flag tells whether the seed came from the player's stored table or was
            // derived from the name. A null seed is printed as "unavailable".
            int? seed = LiveSeeds.EffectiveSeed(sel.Player, key, out bool stored);
            yield return "Key " + key + ": seed " + (seed.HasValue ? seed.Value.ToString(Invariant) : "unavailable")
                         + " (" + (stored ? "stored" : "derived from name") + "); table has "
                         + LiveSeeds.Count(sel.Player) + " entries";
            if (sel.Idol != null)
            {
                ItemDrop.ItemData.SharedData shared = sel.Idol.m_itemData.m_shared;
                // The "R" format prints each float so it round-trips back to the same value, which
                // makes small differences in chance values visible.
                yield return "Idol " + sel.Idol.name + ": upgrade " + shared.m_upgradeChance.ToString("R")
                             + ", break " + shared.m_breakChance.ToString("R") + ", "
                             + "refund " + shared.m_breakReturnIngreientsAmount.ToString("R");
            }
        }

        public IEnumerable<string> Predict(int count)
        {
            string why;
            ForgeSelection sel = Selection(out why);
            if (sel == null)
            {
                // Predict is not an iterator, so the reason is returned wrapped in a one-element
                // array.
                return new[] { why };
            }

            // The count is clamped to 1 to 20, the same range as the config setting. For example,
            // 50 becomes 20 and -3 becomes 1.
            PredictionResult result = _runtime.Pipeline.Predict(sel, System.Math.Max(1, System.Math.Min(20, count)));
            List<string> lines = new List<string>();
            lines.Add(result.Status + " (" + result.Confidence + ", " + result.ProviderName + ") " + result.Reason);
            lines.Add("Repeated attempts at +" + sel.TargetQuality + ":");
            lines.AddRange(Rows(result.RepeatedAttempts));
            // The Progression rows follow the repeated-attempt rows under their own heading.
            lines.Add("Level by level (hypothetical after a predicted failure):");
            lines.AddRange(Rows(result.Progression));
            return lines;
        }

        public IEnumerable<string> Providers()
        {
            ForgeEnvironment env = ForgeEnvironment.Detect(ForgeOracleClientPlugin.Guid);
            foreach (IRulesResolver resolver in ForgeEnvironment.AllResolvers())
            {
                KnownMod mod = KnownMods.Find(resolver.PluginGuid);
                // An empty GUID marks a built-in resolver. For others, an empty version string
                // means the plugin is not loaded and is printed as "no".
                string loaded = resolver.PluginGuid.Length == 0 ? "built in" : ModReflection.Version(resolver.PluginGuid);
                yield return resolver.Id + ": active=" + resolver.IsActive(env.Scan)
                             + ", loaded=" + (loaded.Length > 0 ? loaded : "no") + ", "
                             + "audited=" + (mod?.AuditedVersion ?? "-")
                             + ", live-validated=" + LiveValidation.IsValidated(resolver.PluginGuid);
            }
            // Roll patches and craft patches are listed together with the same prefix.
            foreach (ForeignPatch p in env.Scan.RollPatches) yield return "Foreign patch: " + p;
            foreach (ForeignPatch p in env.Scan.CraftPatches) yield return "Foreign patch: " + p;
            yield return "Selected: " + env.Provider.DisplayName;
        }

        public IEnumerable<string> History()
        {
            yield return _runtime.Recorder.Matched + "/" + _runtime.Recorder.Total + " attempts matched this session";
            foreach (AttemptObservation o in _runtime.Recorder.History)
            {
                yield return o.ToString();
            }
        }

        private IEnumerable<string> SelectionSummary()
        {
            string why;
            ForgeSelection sel = Selection(out why);
            if (sel == null)
            {
                yield return why;
                yield break;
            }

            yield return "Selected: " + sel.Recipe.m_item.gameObject.name + " +" + sel.CurrentQuality + " -> +" + sel.TargetQuality;
            // A one-row prediction is enough for the status summary. Next may be null, and then
            // the seed prints as "unavailable".
            PredictionResult now = _runtime.Pipeline.Predict(sel, 1);
            yield return "Next attempt: " + now.Status + ", confidence " + now.Confidence + " " + now.Reason;
            yield return "Seed: " + (now.Next?.SeedOrigin.ToString() ?? "unavailable");
        }

        private static IEnumerable<string> IssueLines(IReadOnlyList<CompatibilityIssue> issues)
        {
            foreach (CompatibilityIssue i in issues)
            {
                yield return "  " + i;
            }
        }

        private static IEnumerable<string> Rows(IReadOnlyList<AttemptForecast> rows)
        {
            foreach (AttemptForecast a in rows)
            {
                // Fixed six decimals with the invariant culture keep roll text the same across
                // locales.
                string roll = a.Roll.Roll.ToString("0.000000", Invariant);
                // Index is zero-based, so the first row, with Index 0, prints as "1.". Conditional
                // rows get a suffix.
                yield return "  " + (a.Index + 1) + ". +" + a.TargetQuality + " " + a.Status + " roll " + roll + " "
                             + "seed " + a.Roll.Seed + " -> " + a.Roll.NextSeed + " " + (a.Conditional ? "(conditional)" : string.Empty);
            }
        }

        private static ForgeSelection Selection(out string why)
        {
            Player player = Player.m_localPlayer;
            InventoryGui gui = InventoryGui.instance;
            // The reason is set before any check, so every null return carries it, including the
            // case where FromGui reports a state other than Ready.
            why = "No forge selection: open a Forge of Potential and select an item.";
            if (player == null || gui == null)
            {
                return null;
            }

            // Only the Ready state returns the selection. Every other state becomes null.
            return ForgeSelection.FromGui(gui, player, out ForgeSelection sel) == SelectionState.Ready ? sel : null;
        }
    }
}
