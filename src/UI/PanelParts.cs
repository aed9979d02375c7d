/*
 * Builds the detail panel's child widgets and hands them back as read-only handles. Children are
 * added to the root in display order, so the vertical layout shows background, header with icon
 * and title, body, forecast, then a footer with the expand and mode buttons. The two toggle
 * actions reach the footer buttons, and the mode tooltip may be null.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOracle.Plugin.UI;

internal sealed class PanelParts
{
    private PanelParts(Image background, Image icon, TextMeshProUGUI title,
        TextMeshProUGUI body, TextMeshProUGUI forecast, TextMeshProUGUI expand,
        TextMeshProUGUI mode, UITooltip? modeTooltip)
    {
        Background = background;
        Icon = icon;
        Title = title;
        Body = body;
        Forecast = forecast;
        Expand = expand;
        Mode = mode;
        ModeTooltip = modeTooltip;
    }

    public Image Background { get; }
    public Image Icon { get; }
    public TextMeshProUGUI Title { get; }
    public TextMeshProUGUI Body { get; }
    public TextMeshProUGUI Forecast { get; }
    public TextMeshProUGUI Expand { get; }
    public TextMeshProUGUI Mode { get; }
    public UITooltip? ModeTooltip { get; }

    public static PanelParts Build(RectTransform root, InventoryGui gui, Action toggleExpand,
        Action toggleMode)
    {
        var style = gui.m_recipeDecription;
        // Starts at 0.9 opacity; DetailPanel.Apply later sets it from the config.
        var background = UiFactory.Background(root, gui, 0.9f);

        var header = Row("Header", root, 32f);
        var icon = UiFactory.Rect("Icon", header).gameObject.AddComponent<Image>();
        icon.preserveAspect = true;
        // The icon is fixed at 32 by 32, the same as the header row's height.
        Fixed(icon.gameObject, 32f, 32f);

        var title = UiFactory.Text("Title", header, style, 20f, TextAlignmentOptions.Left);
        // Text is created ignoring raycasts, so the title opts in here to receive the drag events
        // DetailPanel attaches to it.
        title.raycastTarget = true;
        Flexible(title.gameObject);

        var body = Paragraph("Body", root, style, 16f);
        var forecast = Paragraph("Forecast", root, style, 15f);

        var footer = Row("Footer", root, 22f);
        // The lambdas adapt the Action arguments to the UnityAction the button factory expects.
        var expand = UiFactory.TextButton("Expand", footer, style, 15f, () => toggleExpand());
        var mode = UiFactory.TextButton("Mode", footer, style, 15f, () => toggleMode());
        Flexible(expand.gameObject);
        Flexible(mode.gameObject);
        // Created with empty text; DetailPanel fills it on each Apply and skips it when it is
        // null.
        var tooltip = UiFactory.Tooltip(mode.gameObject, gui, "Forge Oracle", string.Empty);

        return new PanelParts(background, icon, title, body, forecast, expand, mode, tooltip);
    }

    private static TextMeshProUGUI Paragraph(string name, Transform parent, TMP_Text style,
        float size)
    {
        var text = UiFactory.Text(name, parent, style, size, TextAlignmentOptions.TopLeft);
        // Wrapping keeps long body and forecast text inside the panel's fixed 340 width.
        text.textWrappingMode = TextWrappingModes.Normal;
        return text;
    }

    private static RectTransform Row(string name, Transform parent, float height)
    {
        var row = UiFactory.Rect(name, parent);
        var group = row.gameObject.AddComponent<HorizontalLayoutGroup>();
        group.spacing = 8f;
        group.childControlWidth = true;
        group.childControlHeight = true;
        group.childForceExpandWidth = false;
        group.childForceExpandHeight = false;
        group.childAlignment = TextAnchor.MiddleLeft;
        // A width of -1 leaves the row's preferred width unset, so only the height is fixed.
        Fixed(row.gameObject, -1f, height);
        return row;
    }

    private static void Fixed(GameObject go, float width, float height)
    {
        var element = go.AddComponent<LayoutElement>();
        element.preferredWidth = width;
        element.preferredHeight = height;
        // Setting the minimum height as well stops the layout from shrinking the row below its
        // height.
        element.minHeight = height;
    }

    private static void Flexible(GameObject go)
        => go.AddComponent<LayoutElement>().flexibleWidth = 1f;
}
