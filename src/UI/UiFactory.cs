/*
 * Creates UI objects for the mod's panel so they match the game's crafting panel. Each element is
 * a RectTransform child on the parent's layer; text copies the font and material of a style text,
 * buttons are clickable text, and the background and tooltip copy the crafting panel backdrop and
 * the craft button tooltip when found.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ForgeOracle.Plugin.UI;

/// <summary>
/// New text widgets take the vanilla recipe text's font and material.
/// </summary>
internal static class UiFactory
{
    public static RectTransform Rect(string name, Transform parent)
    {
        // The layer is copied from the parent so the new object renders and culls with the rest of
        // that UI.
        var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        var rect = (RectTransform)go.transform;
        // Passing false keeps local position, rotation and scale instead of preserving the world
        // transform.
        rect.SetParent(parent, false);
        return rect;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, TMP_Text style,
        float size, TextAlignmentOptions alignment)
    {
        var text = Rect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        text.font = style.font;
        text.fontSharedMaterial = style.fontSharedMaterial;
        text.color = Color.white;
        text.fontSize = size;
        text.alignment = alignment;
        text.richText = true;
        // Plain text ignores raycasts so it does not block clicks; buttons and the title turn this
        // back on.
        text.raycastTarget = false;
        return text;
    }

    public static TextMeshProUGUI TextButton(string name, Transform parent, TMP_Text style,
        float size, UnityAction onClick)
    {
        var text = Text(name, parent, style, size, TextAlignmentOptions.Left);
        text.raycastTarget = true;
        var button = text.gameObject.AddComponent<Button>();
        // The text is the button's target graphic, so hovering tints the white text toward warm
        // orange.
        button.targetGraphic = text;
        button.onClick.AddListener(onClick);
        // ColorBlock is a struct, so it is copied, changed and assigned back for the change to
        // take effect.
        var colors = button.colors;
        colors.highlightedColor = new Color(1f, 0.85f, 0.5f);
        button.colors = colors;
        return text;
    }

    /// <summary>
    /// Copies the game's own panel backdrop when one is found, otherwise uses a
    /// dark fallback color.
    /// </summary>
    public static Image Background(RectTransform target, InventoryGui gui, float opacity)
    {
        var image = target.gameObject.AddComponent<Image>();
        var source = FindPanelImage(gui);
        if (source != null)
        {
            image.sprite = source.sprite;
            image.type = source.type;
            image.material = source.material;
            image.pixelsPerUnitMultiplier = source.pixelsPerUnitMultiplier;
        }

        // Without a game backdrop a dark brown base color is used; the opacity is clamped in
        // SetOpacity.
        SetOpacity(image, source != null ? source.color : new Color(0.1f, 0.09f, 0.08f), opacity);
        return image;
    }

    public static void SetOpacity(Image image, Color baseColor, float opacity)
        => image.color = new Color(baseColor.r, baseColor.g, baseColor.b, Mathf.Clamp01(opacity));

    public static UITooltip? Tooltip(GameObject target, InventoryGui gui, string topic, string text)
    {
        var source = gui.m_craftButton.GetComponent<UITooltip>();
        // Returns null when the craft button has no UITooltip or its prefab is missing, so callers
        // must handle null.
        if (source == null || source.m_tooltipPrefab == null) return null;

        var tooltip = target.AddComponent<UITooltip>();
        tooltip.m_tooltipPrefab = source.m_tooltipPrefab;
        tooltip.Set(topic, text, null, default);
        return tooltip;
    }

    private static Image? FindPanelImage(InventoryGui gui)
    {
        var own = gui.m_crafting.GetComponent<Image>();
        // The crafting panel's own Image with a sprite is preferred over any child.
        if (own != null && own.sprite != null) return own;

        // Inactive children are included, and the first image with a sprite whose lowercased name
        // contains "bkg" or "background" is returned.
        foreach (var image in gui.m_crafting.GetComponentsInChildren<Image>(true))
        {
            var name = image.gameObject.name.ToLowerInvariant();
            if (image.sprite != null && (name.Contains("bkg") || name.Contains("background")))
                return image;
        }

        return null;
    }
}
