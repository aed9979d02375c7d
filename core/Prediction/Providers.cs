using System;
using System.Collections.Generic;
using System.Linq;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Items;

namespace ForgeOracle.Core.Prediction
{
    // Asks the providers in order and returns the first known result, else the last one. A
    // provider that throws gives a ProviderError result instead.
    public sealed class ForgePredictionService
    {
        private readonly List<IForgePredictionProvider> _providers;

        public ForgePredictionService(IEnumerable<IForgePredictionProvider> providers)
        {
            _providers = providers.ToList();
        }

        public PredictionResult Predict(ForgeContext context)
        {
            PredictionResult? last = null;
            foreach (IForgePredictionProvider provider in _providers)
            {
                try
                {
                    last = provider.Predict(context);
                }
                catch (Exception ex)
                {
                    last = PredictionResult.Unknown(UnknownReason.ProviderError, provider.Id, provider.DisplayName,
                        context.Issues, ex.Message);
                }
                if (last.IsKnown)
                {
                    return last;
                }
            }
            return last ?? PredictionResult.Unknown(UnknownReason.ProviderError, "", "", context.Issues, "No provider");
        }
    }

    // Emulates the roll from the stored or name-derived seeds. Its id and name are those of the
    // active rules resolver.
    public sealed class RollEmulationProvider(string id, string displayName) : IForgePredictionProvider
    {
        public string Id { get; } = id;
        public string DisplayName { get; } = displayName;

        public PredictionResult Predict(ForgeContext context)
        {
            int target = context.CurrentQuality + 1;
            // At least one row, so a known result always has Next.
            int count = Math.Max(1, context.Count);
            if (!context.Rules.TryGetValue(target, out UpgradeRules rules))
            {
                return Unknown(UnknownReason.MissingThresholds, context, "No rules for quality " + target);
            }
            if (!TryFirstSeed(context, target, out int seed, out SeedOrigin origin))
            {
                return Unknown(UnknownReason.MissingPlayerName, context, "No stored seed and no player name");
            }

            // Attempts at the same target, one after another. The game stores each NextSeed, so
            // every row after the first starts from a stored seed.
            var repeated = new List<AttemptForecast>();
            for (int i = 0; i < count; i++)
            {
                UpgradeRoll roll = UpgradeRoll.FromSeed(seed);
                PredictionStatus status = rules.Outcome(roll.Roll, context.CurrentQuality, out int lost);
                repeated.Add(new AttemptForecast(i, target, roll, status, lost, origin, false));
                seed = roll.NextSeed;
                origin = SeedOrigin.Stored;
            }

            // The first attempt at each higher quality, from that quality's own seed. After a row
            // that is not a success, the item would not reach the later rows.
            var progression = new List<AttemptForecast>();
            bool failed = false;
            for (int q = target; progression.Count < count && context.Rules.TryGetValue(q, out var step); q++)
            {
                if (!TryFirstSeed(context, q, out int first, out SeedOrigin from))
                {
                    break;
                }
                UpgradeRoll roll = UpgradeRoll.FromSeed(first);
                PredictionStatus status = step.Outcome(roll.Roll, q - 1, out int lost);
                progression.Add(new AttemptForecast(progression.Count, q, roll, status, lost, from, failed));
                failed |= status != PredictionStatus.Success;
            }

            bool warned = context.Issues.Any(i => i.Severity >= IssueSeverity.Warning);
            var confidence = context.Rng.Passed && !warned
                ? PredictionConfidence.Verified : PredictionConfidence.Unverified;
            return new PredictionResult(repeated[0].Status, confidence, UnknownReason.None, Id, DisplayName,
                context.Issues, "", repeated, progression, rules);
        }

        private PredictionResult Unknown(UnknownReason reason, ForgeContext context, string error)
            => PredictionResult.Unknown(reason, Id, DisplayName, context.Issues, error);

        // The stored seed for quality, else the one derived from the name; false when there is neither.
        private static bool TryFirstSeed(ForgeContext context, int quality, out int seed, out SeedOrigin origin)
        {
            int key = UpgradeKeys.ComputeKey(context.Item, quality);
            origin = SeedOrigin.Stored;
            if (context.Seeds.TryGet(key, out seed))
            {
                return true;
            }
            origin = SeedOrigin.DerivedFromName;
            bool named = context.PlayerName.Length > 0;
            seed = named ? UpgradeKeys.InitialSeed(context.PlayerName, key) : 0;
            return named;
        }
    }

    // Chosen when another mod patches the roll itself: no emulation can be trusted then.
    public sealed class ModifiedRollProvider : IForgePredictionProvider
    {
        public string Id => "modified";
        public string DisplayName => "Modified forge roll (another mod patches it)";

        public PredictionResult Predict(ForgeContext context) =>
            PredictionResult.Unknown(UnknownReason.ModifiedAlgorithm, Id, DisplayName, context.Issues, "");
    }
}
