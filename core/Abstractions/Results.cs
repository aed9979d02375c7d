using System.Collections.Generic;
using ForgeOracle.Core.Prediction;

namespace ForgeOracle.Core.Abstractions
{
    // Something in the environment that may make a prediction wrong, such as another mod's patch.
    public sealed class CompatibilityIssue(string code, IssueSeverity severity, string source, string detail)
    {
        public string Code { get; } = code;
        public IssueSeverity Severity { get; } = severity;
        public string Source { get; } = source;
        public string Detail { get; } = detail;

        public override string ToString() => Severity + " " + Code + " (" + Source + "): " + Detail;
    }

    // One way of predicting the forge.
    public interface IForgePredictionProvider
    {
        string Id { get; }
        string DisplayName { get; }
        PredictionResult Predict(ForgeContext context);
    }

    // One forecast row: the roll of one attempt and what it gives.
    public sealed class AttemptForecast(int index, int targetQuality, UpgradeRoll roll, PredictionStatus status,
        int levelsLost, SeedOrigin seedOrigin, bool conditional)
    {
        // Zero-based position in its forecast.
        public int Index { get; } = index;
        public int TargetQuality { get; } = targetQuality;
        public UpgradeRoll Roll { get; } = roll;
        public PredictionStatus Status { get; } = status;
        public int LevelsLost { get; } = levelsLost;
        public SeedOrigin SeedOrigin { get; } = seedOrigin;

        // True after a predicted failure: the item would not get here.
        public bool Conditional { get; } = conditional;
    }

    // A provider's prediction for the next attempt with its forecast rows. An unknown result has no
    // rows, and Reason says why.
    public sealed class PredictionResult(PredictionStatus status, PredictionConfidence confidence,
        UnknownReason reason, string providerId, string providerName, IReadOnlyList<CompatibilityIssue> issues,
        string error, IReadOnlyList<AttemptForecast> repeatedAttempts, IReadOnlyList<AttemptForecast> progression,
        UpgradeRules? rules)
    {
        public PredictionStatus Status { get; } = status;
        public PredictionConfidence Confidence { get; } = confidence;
        public UnknownReason Reason { get; } = reason;
        public string ProviderId { get; } = providerId;
        public string ProviderName { get; } = providerName;
        public IReadOnlyList<CompatibilityIssue> Issues { get; } = issues;

        public string Error { get; } = error;

        public AttemptForecast? Next => RepeatedAttempts.Count > 0 ? RepeatedAttempts[0] : null;
        public IReadOnlyList<AttemptForecast> RepeatedAttempts { get; } = repeatedAttempts;
        public IReadOnlyList<AttemptForecast> Progression { get; } = progression;

        // The rules at the target quality.
        public UpgradeRules? Rules { get; } = rules;
        public bool IsKnown => Status != PredictionStatus.Unknown;

        // A result with no prediction. A modified algorithm is unsupported rather than unverified.
        public static PredictionResult Unknown(UnknownReason reason, string providerId, string providerName,
            IReadOnlyList<CompatibilityIssue> issues, string error)
        {
            var confidence = reason == UnknownReason.ModifiedAlgorithm
                ? PredictionConfidence.Unsupported : PredictionConfidence.Unverified;
            return new PredictionResult(PredictionStatus.Unknown, confidence, reason, providerId, providerName,
                issues, error, [], [], null);
        }
    }
}
