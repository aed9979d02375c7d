/*
 * Turns a forge selection into a PredictionResult. Predict detects the compatibility environment
 * afresh on each call. It stops early on a failed generator self-test or when rules for the target
 * quality are missing. Otherwise it snapshots the live seeds into a ForgeContext and runs the
 * environment's provider over it. Unknown builds a failure result tagged with the last detected
 * environment.
 */
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin.Compatibility;
using ForgeOracle.Plugin.Diagnostics;
using ForgeOracle.Plugin.Game;
using System;
using System.Collections.Generic;

namespace ForgeOracle.Plugin.Prediction
{
    /// <summary>
    /// Detects the compatibility environment on every prediction, resolves the upgrade rules for the
    /// requested qualities and runs the environment's IForgePredictionProvider over the live seeds.
    /// </summary>
    internal sealed class PredictionPipeline
    {
        private readonly string _harmonyId;
        private readonly Func<RngSelfTestResult> _rng;

        public PredictionPipeline(string harmonyId, Func<RngSelfTestResult> rng)
        {
            _harmonyId = harmonyId;
            _rng = rng;
        }

        /// <summary>
        /// Set by each Predict call before any early return, so a failed prediction also updates
        /// it.
        /// </summary>
        public ForgeEnvironment? LastEnvironment { get; private set; }

        public PredictionResult Unknown(UnknownReason reason, string error = "")
        {
            // Before the first Predict there is no stored environment, so one is detected only to
            // tag the result.
            var env = LastEnvironment ?? ForgeEnvironment.Detect(_harmonyId);
            return PredictionResult.Unknown(reason, env.Provider.Id, env.Provider.DisplayName, env.Issues, error);
        }

        public PredictionResult Predict(ForgeSelection selection, int count)
        {
            var env = ForgeEnvironment.Detect(_harmonyId);
            LastEnvironment = env;

            var rng = _rng();
            // A failed generator self-test is not a mod incompatibility: no rule table, provider or
            // confidence level can make a shifted generator predict the real next roll.
            if (rng.Ran && !rng.Passed)
            {
                return PredictionResult.Unknown(UnknownReason.RngMismatch, env.Provider.Id, env.Provider.DisplayName,
                    env.Issues, rng.ToString());
            }

            var rules = ResolveRules(env.Resolver, selection, count, out string problem);
            // Only the target quality is required. Later qualities that fail to resolve just
            // shorten the forecast.
            if (!rules.ContainsKey(selection.TargetQuality))
            {
                return PredictionResult.Unknown(UnknownReason.MissingThresholds, env.Provider.Id, env.Provider.DisplayName,
                    env.Issues, problem);
            }

            var context = BuildContext(selection, rules, rng, count, Issues(env, selection));
            // The service is handed only this environment's provider.
            return new ForgePredictionService([env.Provider]).Predict(context);
        }

        private static ForgeContext BuildContext(ForgeSelection selection,
            Dictionary<int, UpgradeRules> rules, RngSelfTestResult rng, int count,
            IReadOnlyList<CompatibilityIssue> issues)
        {
            var identity = selection.Identity();
            // Seeds are captured for count attempts, starting from the current quality.
            var seeds = LiveSeeds.Snapshot(selection.Player, identity, selection.CurrentQuality, count);
            return new ForgeContext(identity, selection.CurrentQuality, selection.Player.GetPlayerName(),
                seeds, rules, rng.ToProfile(), count, issues);
        }

        private static Dictionary<int, UpgradeRules> ResolveRules(IRulesResolver resolver,
            ForgeSelection selection, int count, out string problem)
        {
            var rules = new Dictionary<int, UpgradeRules>();
            problem = string.Empty;

            // Resolves count consecutive qualities from the target and stops at the first failure,
            // so the map is always a gapless run. Example: target 3 and count 4 try 3, 4, 5 and 6.
            // If 5 fails, the map holds 3 and 4, and problem holds the resolver's message for 5.
            // With count 0 nothing is tried and the map stays empty.
            for (int q = selection.TargetQuality; q < selection.TargetQuality + count; q++)
            {
                if (!resolver.TryResolve(selection, q, out var resolved, out problem) || resolved == null)
                {
                    break;
                }
                rules[q] = resolved;
            }

            return rules;
        }

        private static IReadOnlyList<CompatibilityIssue> Issues(ForgeEnvironment env, ForgeSelection selection)
        {
            // Copies the environment's list, so the added warning does not change env.Issues.
            var issues = new List<CompatibilityIssue>(env.Issues);
            // The warning is added only when the idol has more than one quality level and the
            // resolver belongs to one particular skills plugin GUID.
            if (selection.Idol != null && selection.Idol.m_itemData.m_shared.m_maxQuality > 1
                && env.Resolver.PluginGuid == "MidnightsFX.ImpactfulSkills")
            {
                issues.Add(new CompatibilityIssue("idol-quality-scaling", IssueSeverity.Warning,
                    "MidnightsFX.ImpactfulSkills",
                    "This idol has quality levels; ImpactfulSkills may raise the result."));
            }
            return issues;
        }
    }
}
