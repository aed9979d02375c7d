/*
 * Builds a floating detail panel as a child of the crafting panel, places it on one side of that
 * panel and fills it from a ViewModel on each Apply. Create replaces any earlier panel of the same
 * name, builds the layout and child widgets, and wires dragging on the title so a drop stores the
 * position as a config offset. Place runs on every Apply, so side, offset, scale and the reset
 * flag from config take effect on the next render.
 */
using System;
using ForgeOracle.Plugin.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOracle.Plugin.UI;

internal sealed class DetailPanel
{
    public const string ObjectName = "ForgeOracle_Panel";
    private const float Width = 340f;
    private const float Gap = 12f;

    /// <summary>
    /// One corner buffer shared by all instances; GetWorldCorners fills it in place on each
    /// FreeSide call.
    /// </summary>
    private static readonly Vector3[] Corners = new Vector3[4];

    private readonly RectTransform _root;
    private readonly Image _background;
    /// <summary>
    /// The backdrop color is captured once so each opacity change starts from the original RGB.
    /// </summary>
    private readonly Color _backgroundColor;
    private readonly Image _icon;
    private readonly TMPro.TextMeshProUGUI _title;
    private readonly TMPro.TextMeshProUGUI _body;
    private readonly TMPro.TextMeshProUGUI _forecast;
    private readonly TMPro.TextMeshProUGUI _expand;
    private readonly TMPro.TextMeshProUGUI _mode;
    private readonly UITooltip _modeTooltip;

    /// <summary>
    /// Remembers the side from the last Place so the drop callback measures the offset against the
    /// same base position.
    /// </summary>
    private PanelSide _side = PanelSide.Right;

    private DetailPanel(RectTransform root, PanelParts parts)
    {
        _root = root;
        _background = parts.Background;
        _backgroundColor = parts.Background.color;
        _icon = parts.Icon;
        _title = parts.Title;
        _body = parts.Body;
        _forecast = parts.Forecast;
        _expand = parts.Expand;
        _mode = parts.Mode;
        _modeTooltip = parts.ModeTooltip;
    }

    /// <summary>
    /// _root is a Unity object, so this comparison also reports false once the GameObject has been
    /// destroyed.
    /// </summary>
    public bool Alive => _root != null;

    public static DetailPanel Create(InventoryGui gui, PluginConfig cfg,
        Action toggleExpand, Action toggleMode)
    {
        // A panel with the same object name left under the crafting panel is destroyed before a
        // new one is built.
        var existing = gui.m_crafting.Find(ObjectName);
        if (existing != null) UnityEngine.Object.Destroy(existing.gameObject);

        var root = UiFactory.Rect(ObjectName, gui.m_crafting);
        // Width is fixed at 340; height starts at 0 and is set by the ContentSizeFitter added in
        // Layout.
        root.sizeDelta = new Vector2(Width, 0f);
        Layout(root);

        var parts = PanelParts.Build(root, gui, toggleExpand, toggleMode);
        var panel = new DetailPanel(root, parts);

        var drag = parts.Title.gameObject.AddComponent<PanelDrag>();
        drag.Target = root;
        drag.Enabled = () => cfg.Draggable.Value;
        // Example: on the right the base is (12, 0), so a drop at (40, -30) stores the offset (28,
        // -30).
        drag.Dropped = position => cfg.PanelOffset.Value = position - BasePosition(panel._side);

        return panel;
    }

    public void Apply(ViewModel model, PluginConfig cfg, string title, string expandLabel,
        string modeLabel, string modeTooltip)
    {
        // Visibility follows the config on every call, and a hidden panel is not refreshed.
        _root.gameObject.SetActive(cfg.ShowDetailPanel.Value);
        if (!cfg.ShowDetailPanel.Value) return;

        Place(cfg);
        UiFactory.SetOpacity(_background, _backgroundColor, cfg.PanelOpacity.Value);

        _title.text = $"<b>{title}</b>";
        _icon.sprite = model.Icon;
        _icon.enabled = model.Icon != null;

        _body.text = model.PanelBody;
        _forecast.text = model.Forecast;
        _forecast.gameObject.SetActive(model.Forecast.Length > 0);

        _expand.text = expandLabel;
        _mode.text = modeLabel;
        // The mode button is shown only in the expanded layout.
        _mode.gameObject.SetActive(cfg.ExpandedLayout.Value);

        // The tooltip is null when the game's craft button had no usable tooltip; with tooltips
        // disabled it gets empty text.
        _modeTooltip?.Set(title, cfg.EnableTooltips.Value ? modeTooltip : string.Empty, null,
            default);
    }

    public void SetVisible(bool visible)
    {
        if (Alive) _root.gameObject.SetActive(visible);
    }

    public void Destroy()
    {
        if (Alive) UnityEngine.Object.Destroy(_root.gameObject);
    }

    /// <summary>
    /// In <see cref="PanelSide.Auto"/> the panel goes to whichever side of the
    /// recipe list has room, otherwise to the roomier side.
    /// </summary>
    private void Place(PluginConfig cfg)
    {
        // The reset flag is checked on every Place, so ResetPanel runs each time Place sees the
        // flag set.
        if (cfg.ResetPanelPosition.Value) cfg.ResetPanel();

        _side = cfg.Side.Value == PanelSide.Auto ? FreeSide(cfg.UiScale.Value) : cfg.Side.Value;
        var right = _side == PanelSide.Right;

        // Anchored to the top-right or top-left corner of the crafting panel, with the pivot on
        // the opposite edge so the panel extends outward.
        _root.anchorMin = _root.anchorMax = new Vector2(right ? 1f : 0f, 1f);
        _root.pivot = new Vector2(right ? 0f : 1f, 1f);
        _root.anchoredPosition = BasePosition(_side) + cfg.PanelOffset.Value;
        _root.localScale = Vector3.one * cfg.UiScale.Value;
    }

    private PanelSide FreeSide(float scale)
    {
        // The parent is the crafting panel that Create attached the root to.
        var recipeList = (RectTransform)_root.parent;
        var canvas = recipeList.GetComponentInParent<Canvas>();
        if (canvas == null) return PanelSide.Right;

        var root = canvas.rootCanvas;
        // Screen-space overlay canvases take a null camera in WorldToScreenPoint; other render
        // modes use the canvas camera.
        var screenCamera = root.renderMode == RenderMode.ScreenSpaceOverlay
            ? null : root.worldCamera;

        recipeList.GetWorldCorners(Corners);
        var left = RectTransformUtility.WorldToScreenPoint(screenCamera, Corners[0]).x;
        var right = Screen.width - RectTransformUtility.WorldToScreenPoint(screenCamera, Corners[2]).x;
        // Example: (340 + 12) × scale 1.0 × canvas scale factor 1.5 requires 528 screen pixels.
        var needed = (Width + Gap) * scale * root.scaleFactor;

        if (right >= needed) return PanelSide.Right;
        if (left >= needed) return PanelSide.Left;
        // When neither side has room the wider side wins, and a tie goes to the right.
        return right >= left ? PanelSide.Right : PanelSide.Left;
    }

    private static Vector2 BasePosition(PanelSide side)
        => new(side == PanelSide.Right ? Gap : -Gap, 0f);

    private static void Layout(RectTransform root)
    {
        var group = root.gameObject.AddComponent<VerticalLayoutGroup>();
        group.padding = new RectOffset(14, 14, 12, 12);
        group.spacing = 6f;
        group.childControlWidth = true;
        group.childControlHeight = true;
        group.childForceExpandWidth = true;
        // Heights are not forced, so each child keeps its preferred height and the fitter sizes
        // the root to their total.
        group.childForceExpandHeight = false;

        var fitter = root.gameObject.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
    }
}
