// Stand-in for the ForesightForge mod: its plug-in, whose setting picks how a failed upgrade is
// settled, and its upgrade simulator. It does not change the game's own upgrade attempt.
using System;
using BepInEx;
using BepInEx.Configuration;

namespace ForesightForge
{
    public enum OutcomeMode
    {
        Vanilla,
        TierScaled
    }

    public enum FailureType
    {
        NoChange,
        Downgrade,
        Break
    }

    [BepInPlugin(Guid, "ForesightForge", "1.4.2")]
    public class ForesightForgePlugin : BaseUnityPlugin
    {
        public const string Guid = "com.modauthor.foresightforge";

        private static ConfigEntry<OutcomeMode> _mode;

        public static OutcomeMode EffectiveOutcomeMode => _mode?.Value ?? OutcomeMode.TierScaled;

        private void Awake()
        {
            _mode = Config.Bind("General", "OutcomeMode", OutcomeMode.TierScaled,
                "Vanilla keeps the game's failures; TierScaled narrows breaking by idol tier and adds level loss.");
        }
    }

    public static class UpgradeSimulator
    {
        // The idol's tier is its quality level.
        public static int GetIdolTier(ItemDrop idol) => Math.Max(1, idol.m_itemData.m_quality);

        // A failed roll (at or above the upgrade chance). In TierScaled mode the break band is
        // divided by the tier, and the upper half of the rest of the failures costs a level.
        public static FailureType EvaluateFailure(float roll, float upgradeChance, float breakChance, int tier,
            OutcomeMode mode)
        {
            float band = mode == OutcomeMode.TierScaled ? breakChance / tier : breakChance;
            if (roll >= 1f - band) return FailureType.Break;
            if (mode == OutcomeMode.Vanilla) return FailureType.NoChange;
            return roll >= (upgradeChance + 1f - band) / 2f ? FailureType.Downgrade : FailureType.NoChange;
        }
    }
}
