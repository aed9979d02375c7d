namespace ForgeOracle.Plugin.UI;

/// <summary>
/// Which table the panel shows. The names pick the "panel.forecast." and "tooltip." texts.
/// </summary>
internal enum ForecastMode
{
    RepeatedAttempts,
    Progression,
}

/// <summary>
/// The side of the recipe list the panel attaches to. Auto picks the side with room.
/// </summary>
internal enum PanelSide
{
    Auto,
    Left,
    Right,
}

/// <summary>
/// The status marks: symbols when the font has them, Latin characters otherwise.
/// </summary>
internal enum GlyphSet
{
    Symbols,
    Latin,
}
