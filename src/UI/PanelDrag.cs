using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ForgeOracle.Plugin.UI;

/// <summary>
/// Moves the panel while dragging; on drop the position goes to the panel's
/// callback, which stores it as an offset from the computed base position.
/// </summary>
internal sealed class PanelDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // A component takes no constructor arguments, so the panel assigns these right
    // after AddComponent.
    public RectTransform? Target { get; set; }
    public Func<bool>? Enabled { get; set; }
    public Action<Vector2>? Dropped { get; set; }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        // A null Enabled means dragging is always allowed.
        if (Target == null || Enabled != null && !Enabled()) return;

        var canvas = Target.GetComponentInParent<Canvas>();
        var scale = canvas != null ? canvas.rootCanvas.scaleFactor : 1f;
        // The delta is in screen pixels, so dividing by the canvas scaleFactor gives canvas units.
        // At factor 2 a 10 px move shifts 5 units. The 0.01 floor avoids dividing by zero.
        Target.anchoredPosition += eventData.delta / Mathf.Max(0.01f, scale);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The position is reported only while dragging is enabled.
        if (Target != null && (Enabled == null || Enabled())) Dropped?.Invoke(Target.anchoredPosition);
    }
}
