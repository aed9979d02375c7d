using ForgeOracle.Core.Abstractions;
using ForgeOracle.Plugin.Configuration;
using ForgeOracle.Plugin.Localization;
using UnityEngine;

namespace ForgeOracle.Plugin.Prediction
{
    /// <summary>
    /// Intercepts the craft button when the predicted attempt destroys the item. First click arms,
    /// a second click within five seconds lets the native code run. UnityEngine.Time.unscaledTime is
    /// used because Time.time freezes while a pause menu is open.
    /// </summary>
    internal sealed class ConfirmationGuard
    {
        private const float WindowSeconds = 5f;
        private readonly PluginConfig _cfg;
        private readonly Localizer _loc;
        private readonly PredictionController _controller;
        private object? _armedItem;
        private float _armedAt = float.NegativeInfinity;

        public ConfirmationGuard(PluginConfig cfg, Localizer loc, PredictionController controller)
        {
            _cfg = cfg;
            _loc = loc;
            _controller = controller;
        }

        public bool ShouldBlock(InventoryGui gui)
        {
            var item = gui.m_selectedRecipe.ItemData;
            if (!_cfg.ConfirmDestruction.Value || item == null || !PredictsDestruction(item))
            {
                return false;
            }

            // Confirmation needs the very same item instance by reference, within five seconds of
            // arming. Another stack with equal data re-arms instead.
            bool confirmed = ReferenceEquals(item, _armedItem)
                && Time.unscaledTime - _armedAt <= WindowSeconds;

            // A confirmed click disarms, so the next destructive attempt needs two clicks again. A
            // late second click re-arms with a fresh time instead of passing.
            _armedItem = confirmed ? null : item;
            _armedAt = confirmed ? float.NegativeInfinity : Time.unscaledTime;

            if (!confirmed)
            {
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, _loc.Get("confirm.destroy"));
            }

            return !confirmed;
        }

        private bool PredictsDestruction(ItemDrop.ItemData item)
        {
            // Blocks only when the stored prediction belongs to this exact item instance. A
            // prediction for a different or cleared selection never blocks crafting.
            return _controller.Current != null
                && _controller.Current.Status == PredictionStatus.Destroyed
                && ReferenceEquals(_controller.CurrentSelection?.Item, item);
        }
    }
}
