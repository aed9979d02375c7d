using ForgeOracle.Core.Abstractions;
using UnityEngine;

namespace ForgeOracle.Plugin.UI;

/// <summary>
/// Everything the view needs; the compact line, the panel and the sound all
/// read this.
/// </summary>
internal sealed class ViewModel
{
    public ViewModel(PredictionStatus status, string compactText, string compactColor,
        string panelBody, string forecast)
    {
        Status = status;
        CompactText = compactText;
        CompactColor = compactColor;
        PanelBody = panelBody;
        Forecast = forecast;
    }

    public PredictionStatus Status { get; }
    public string CompactText { get; }
    public string CompactColor { get; }
    public string PanelBody { get; }
    public string Forecast { get; }
    /// <summary>
    /// Icon and CompactNote are set after construction. A null icon hides the panel icon.
    /// </summary>
    public Sprite? Icon { get; set; }
    /// <summary>
    /// This defaults to empty rather than null, because CompactLine reads Length. An empty note
    /// omits the note segment.
    /// </summary>
    public string CompactNote { get; set; } = string.Empty;
}
