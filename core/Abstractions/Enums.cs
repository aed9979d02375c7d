namespace ForgeOracle.Core.Abstractions
{
    // Member names are also localization keys in the plug-in's Texts.

    public enum PredictionStatus
    {
        Unknown,
        Success,
        NoChange,
        LevelLoss,
        Destroyed,
    }

    public enum PredictionConfidence
    {
        Verified,
        Unverified,
        Unsupported,
    }

    // Why there is no prediction. None on a known result.
    public enum UnknownReason
    {
        None,
        NoUpgraderResource,
        MissingPlayerName,
        MissingThresholds,
        ModifiedAlgorithm,
        RngMismatch,
        ProviderError,
    }

    public enum SelectionState
    {
        Ready,
        NotAtUpgrader,
        NoSelection,
        NoUpgraderResource,
    }

    public enum SeedOrigin
    {
        Stored,
        DerivedFromName,
    }

    // Ordered by weight: callers compare severities with >=.
    public enum IssueSeverity
    {
        Info,
        Warning,
        Error,
    }
}
