using System;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Random;

namespace ForgeOracle.Core.Prediction
{
    // One attempt as Player.GetItemUpgradeChance runs it: the roll, then the next seed the game stores.
    public sealed class UpgradeRoll
    {
        private UpgradeRoll(int seed, float roll, int nextSeed)
        {
            Seed = seed;
            Roll = roll;
            NextSeed = nextSeed;
        }

        public int Seed { get; }
        public float Roll { get; }
        public int NextSeed { get; }

        public static UpgradeRoll FromSeed(int seed)
        {
            var rng = UnityXorShift128.FromSeed(seed);
            float roll = rng.NextFloat();
            return new UpgradeRoll(seed, roll, rng.Range(0, 99999999));
        }
    }

    // How a custom failure model classifies a failed roll.
    public enum FailureKind
    {
        Break,
        Downgrade,
        NoOp,
    }

    // Decides what a failed roll gives: vanilla breaks the item at 1 - breakChance, a custom model
    // asks its classifier.
    public sealed class FailureModel
    {
        private FailureModel(Func<float, FailureKind>? classifier, int downgradeLevels, int minQuality,
            string description)
        {
            Classifier = classifier;
            DowngradeLevels = downgradeLevels;
            MinQuality = minQuality;
            Description = description;
        }

        public static FailureModel Vanilla { get; } = new FailureModel(null, 0, 0, "Vanilla");

        public static FailureModel Custom(Func<float, FailureKind> classifier, int downgradeLevels, int minQuality,
            string description) => new FailureModel(classifier, downgradeLevels, minQuality, description);

        public Func<float, FailureKind>? Classifier { get; }
        public int DowngradeLevels { get; }
        public int MinQuality { get; }
        public string Description { get; }

        // The result of a roll that missed the success chance, for an item at currentQuality.
        public PredictionStatus Classify(float roll, float breakChance, int currentQuality, out int levelsLost)
        {
            levelsLost = 0;
            if (Classifier == null)
            {
                return roll >= 1f - breakChance ? PredictionStatus.Destroyed : PredictionStatus.NoChange;
            }

            FailureKind kind = Classifier(roll);
            if (kind == FailureKind.Downgrade)
            {
                // Never below MinQuality. With no level left to lose, nothing happens.
                levelsLost = Math.Max(0, Math.Min(DowngradeLevels, currentQuality - MinQuality));
                return levelsLost > 0 ? PredictionStatus.LevelLoss : PredictionStatus.NoChange;
            }
            return kind == FailureKind.Break ? PredictionStatus.Destroyed : PredictionStatus.NoChange;
        }
    }

    // The chances of one upgrade step, where they came from, and the failure model.
    public sealed class UpgradeRules(float successChance, float breakChance, float refund, string source,
        FailureModel failure)
    {
        public float SuccessChance { get; } = successChance;
        public float BreakChance { get; } = breakChance;

        // The share of ingredients returned when the item breaks.
        public float Refund { get; } = refund;
        public string Source { get; } = source;
        public FailureModel Failure { get; } = failure;

        // Below SuccessChance the roll succeeds; otherwise the failure model decides.
        public PredictionStatus Outcome(float roll, int currentQuality, out int levelsLost)
        {
            levelsLost = 0;
            return roll < SuccessChance
                ? PredictionStatus.Success
                : Failure.Classify(roll, BreakChance, currentQuality, out levelsLost);
        }
    }
}
