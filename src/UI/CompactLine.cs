/*
 * Builds a rich-text status prefix from a ViewModel and prepends it to the vanilla recipe
 * description. Apply sets or clears the stored prefix and Decorate writes it, so the line appears
 * only after Apply has run with visible set to true.
 */
using ForgeOracle.Core.Abstractions;
using TMPro;
using UnityEngine;

namespace ForgeOracle.Plugin.UI;

/// <summary>
/// The one-line status, written as a prefix on the vanilla recipe description.
/// </summary>
internal sealed class CompactLine
{
    private string? _prefix;
    private GlyphSet? _glyphs;

    public void Apply(ViewModel model, InventoryGui gui, bool visible, float scale)
    {
        if (!visible)
        {
            _prefix = null;
            return;
        }

        // The glyph set is detected once from the description font and then cached for this
        // instance's lifetime.
        var glyphs = _glyphs ??= Glyphs.Detect(gui.m_recipeDecription.font);
        var icon = Glyphs.For(model.Status, glyphs);
        // Example: scale 1.25 gives a 140% status size and a 100% note size.
        var size = Mathf.RoundToInt(112f * scale);
        var noteSize = Mathf.RoundToInt(80f * scale);
        var note = model.CompactNote.Length == 0
            ? string.Empty
            : $"  <size={noteSize}%><color={Palette.Muted}>· {model.CompactNote}</color></size>";
        _prefix = $"<size={size}%><b><color={model.CompactColor}>{icon} {model.CompactText}</color></b></size>"
                  + note + "\n";
    }

    public void Clear() => _prefix = null;

    public void Decorate(InventoryGui gui)
    {
        var description = gui.m_recipeDecription;
        // Nothing is written while the description is disabled; otherwise the prefix goes in front
        // of whatever text it currently holds.
        if (_prefix != null && description.enabled) description.text = _prefix + description.text;
    }
}
