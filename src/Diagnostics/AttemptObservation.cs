using System;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;

namespace ForgeOracle.Plugin.Diagnostics
{
    // One recorded forge attempt: the prediction shown *before* it, the actual
    // roll, and the observed result. Kept as plain data so the recorder buffer
    // and log lines share one format.
    internal sealed class AttemptObservation
    {
        public AttemptObservation(string prefab, int currentQuality, PredictionResult predicted)
        {
            Time = DateTime.Now;
            Prefab = prefab;
            CurrentQuality = currentQuality;
            Predicted = predicted;
            // This stays Unknown when End never classifies the observation, and then
            // OutcomeMatches is false.
            Observed = PredictionStatus.Unknown; // until the inferred outcome arrives
        }

        public DateTime Time { get; }
        public string Prefab { get; }
        public int CurrentQuality { get; }
        public PredictionResult Predicted { get; }

        public float? ActualRoll { get; set; }

        public int? ActualNextSeed { get; set; }

        // The stored idol chances at the moment of the attempt.
        public float SuccessAtRoll { get; set; }

        /// <summary>
        /// These stay 0 when the selection had no idol.
        /// </summary>
        public float BreakAtRoll { get; set; }
        public PredictionStatus Observed { get; set; }

        // The quality whose count the attempt increased.
        public int ObservedQuality { get; set; }

        public bool RollMatches
        {
            // The comparison is exact on purpose, because the emulated roll has to reproduce the
            // engine's float bit for bit. The self-test uses the same equality.
            get { return ActualRoll.HasValue && Predicted.Next != null
                    && Predicted.Next.Roll.Roll == ActualRoll.Value; }
        }

        public bool SeedMatches
        {
            get { return ActualNextSeed.HasValue && Predicted.Next != null
                    && Predicted.Next.Roll.NextSeed == ActualNextSeed.Value; }
        }

        // Whether the observed classification agrees with the first-attempt prediction.
        public bool OutcomeMatches
        {
            // An unknown prediction never counts as a match, even when Observed is also Unknown.
            get { return Predicted.IsKnown && Predicted.Status == Observed; }
        }

        /// <summary>
        /// An attempt counts as matched only when the roll, the next seed and the outcome all
        /// agree.
        /// </summary>
        public bool Matches { get { return RollMatches && SeedMatches && OutcomeMatches; } }

        public override string ToString()
        {
            // Invariant culture keeps "." as the decimal separator in log lines, whatever the
            // system locale.
            var inv = System.Globalization.CultureInfo.InvariantCulture;

            string predictedRoll = Predicted.Next != null
                ? Predicted.Next.Roll.Roll.ToString("0.000000", inv) : "-";
            string predictedSeed = Predicted.Next != null
                ? Predicted.Next.Roll.NextSeed.ToString(inv) : "-";

            // A result with no prediction is reported as NOT PREDICTED rather than MISMATCH. For
            // example, an item at +2 prints "+2->+3".
            return string.Format(
                       "{0:HH:mm:ss} {1} +{2}->+{3}: predicted {4} (roll {5}, next seed {6}, {7}, {8}); observed {9} -> q{10} (roll {11}, next seed {12}, odds {13}/{14}) => {15}",
                       Time, Prefab, CurrentQuality, CurrentQuality + 1,
                       Predicted.Status, predictedRoll, predictedSeed, Predicted.Confidence, Predicted.ProviderId,
                       Observed, ObservedQuality,
                       ActualRoll.HasValue ? ActualRoll.Value.ToString("0.000000", inv) : "-",
                       ActualNextSeed.HasValue ? ActualNextSeed.Value.ToString(inv) : "-",
                       SuccessAtRoll.ToString("0.0000", inv), BreakAtRoll.ToString("0.0000", inv),
                       !Predicted.IsKnown ? "NOT PREDICTED" : (Matches ? "MATCH" : "MISMATCH"));
        }
    }
}
