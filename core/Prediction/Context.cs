using System.Collections.Generic;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Items;

namespace ForgeOracle.Core.Prediction
{
    public sealed class RngProfile(bool passed, string detail)
    {
        public bool Passed { get; } = passed;
        public string Detail { get; } = detail;
    }

    // The seeds the player had stored for some keys, copied once so a prediction reads one view.
    public sealed class SeedSnapshot
    {
        public delegate bool SeedLookup(int key, out int seed);

        private readonly Dictionary<int, int> _seeds = new Dictionary<int, int>();

        // Keeps only the keys that have a stored seed.
        public static SeedSnapshot Capture(IEnumerable<int> keys, SeedLookup lookup)
        {
            var snapshot = new SeedSnapshot();
            foreach (int key in keys)
            {
                if (lookup(key, out int seed))
                {
                    snapshot._seeds[key] = seed;
                }
            }
            return snapshot;
        }

        public bool TryGet(int key, out int seed) => _seeds.TryGetValue(key, out seed);
    }

    // Everything a provider needs for one prediction.
    public sealed class ForgeContext(ItemIdentity item, int currentQuality, string? playerName, SeedSnapshot seeds,
        IReadOnlyDictionary<int, UpgradeRules> rules, RngProfile rng, int count, IReadOnlyList<CompatibilityIssue> issues)
    {
        public ItemIdentity Item { get; } = item;
        public int CurrentQuality { get; } = currentQuality;

        public string PlayerName { get; } = playerName ?? string.Empty;
        public SeedSnapshot Seeds { get; } = seeds;

        // Keyed by target quality, from CurrentQuality + 1 without gaps.
        public IReadOnlyDictionary<int, UpgradeRules> Rules { get; } = rules;
        public RngProfile Rng { get; } = rng;

        public int Count { get; } = count;
        public IReadOnlyList<CompatibilityIssue> Issues { get; } = issues;

        // The keys of targets currentQuality + 1 to currentQuality + count.
        public static IReadOnlyList<int> KeysFor(ItemIdentity item, int currentQuality, int count)
        {
            var keys = new List<int>();
            for (int q = currentQuality + 1; q <= currentQuality + count; q++)
            {
                keys.Add(UpgradeKeys.ComputeKey(item, q));
            }
            return keys;
        }
    }
}
