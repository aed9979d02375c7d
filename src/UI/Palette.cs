/*
 * Maps a prediction status to a hex color, with alternates for colorblind mode; Unknown is the
 * same in both, and any other status gets gray.
 */
using ForgeOracle.Core.Abstractions;

namespace ForgeOracle.Plugin.UI;

internal static class Palette
{
    public const string Muted = "#A8A8A8";
    public const string Warning = "#FFCC66";

    public static string For(PredictionStatus status, bool colorblind) => status switch
    {
        PredictionStatus.Success => colorblind ? "#4DA6FF" : "#6BD66B",
        PredictionStatus.Destroyed => colorblind ? "#FF9900" : "#FF5C5C",
        PredictionStatus.LevelLoss => colorblind ? "#FFE066" : "#FFB34D",
        PredictionStatus.Unknown => "#D0D0D0",
        _ => "#9A9A9A",
    };
}
