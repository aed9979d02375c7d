using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin.Game;

namespace ForgeOracle.Plugin.Compatibility
{
    /// <summary>
    /// Supplies the upgrade rules for one forge implementation: the game's own, or a mod's that
    /// changes what a failed roll gives.
    /// </summary>
    internal interface IRulesResolver
    {
        string Id { get; }
        string DisplayName { get; }

        /// <summary>
        /// Empty for the built-in rules, which belong to no plugin.
        /// </summary>
        string PluginGuid { get; }

        // A Texts key shown under the forecast table, or null for none.
        string ForecastNoteKey { get; }

        bool IsActive(ForgeScan scan);

        bool TryResolve(ForgeSelection selection, int targetQuality, out UpgradeRules rules, out string problem);
    }

    /// <summary>
    /// The game's own rules, read from the idol's shared data. Always active, so it is the last
    /// resolver tried.
    /// </summary>
    internal sealed class VanillaRulesResolver : IRulesResolver
    {
        public string Id
        {
            get { return "vanilla"; }
        }

        public string DisplayName
        {
            get { return "Vanilla roll"; }
        }

        public string PluginGuid
        {
            get { return string.Empty; }
        }

        public string ForecastNoteKey
        {
            get { return null; }
        }

        public bool IsActive(ForgeScan scan)
        {
            return true;
        }

        public bool TryResolve(ForgeSelection selection, int targetQuality, out UpgradeRules rules, out string problem)
        {
            rules = null;
            if (selection.Idol == null)
            {
                problem = "The recipe has no Forge of Potential idol";
                return false;
            }

            int max = selection.Item.m_shared.m_maxQuality;
            if (targetQuality > max)
            {
                problem = "+" + targetQuality + " is above the item's maximum +" + max;
                return false;
            }

            ItemDrop.ItemData.SharedData shared = selection.Idol.m_itemData.m_shared;
            rules = new UpgradeRules(shared.m_upgradeChance, shared.m_breakChance,
                shared.m_breakReturnIngreientsAmount, selection.Idol.name, FailureModel.Vanilla);
            problem = string.Empty;
            return true;
        }
    }
}
