/*
 * Supplies upgrade rules when the ForesightForge plugin is loaded and its effective outcome mode
 * reads "TierScaled". The plugin type, its simulator type and the mode property are all found by
 * name through reflection, so there is no compile-time dependency on that plugin. IsActive checks
 * the scan for the plugin and then reads the mode. TryResolve then takes the idol's upgrade and
 * break chances from its shared item data, gets the idol tier from the simulator, and builds rules
 * whose failure model sends each roll through the simulator's EvaluateFailure. The simulator's
 * answer is mapped by name to a core FailureKind.
 */
using System;
using System.Reflection;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin.Game;
using HarmonyLib;

namespace ForgeOracle.Plugin.Compatibility
{
    /// <summary>
    /// Rules for ForesightForge's "TierScaled" mode. Failures are classified through ForesightForge's own
    /// simulator, reached by reflection, while the upgrade and break chances are read from the idol.
    /// </summary>
    internal sealed class ForesightForgeRulesResolver : IRulesResolver
    {
        public string Id
        {
            get { return "foresightforge"; }
        }

        public string DisplayName
        {
            get { return "Vanilla roll + ForesightForge TierScaled"; }
        }

        public string PluginGuid
        {
            get { return "com.modauthor.foresightforge"; }
        }

        public string ForecastNoteKey
        {
            get { return null; }
        }

        /// <summary>
        /// Lazily cached reflection results. If a lookup returns null, the `??` in the getters
        /// repeats the lookup on every later access, so a type that loads later can still be found.
        /// </summary>
        private Type _plugin;
        private Type _simulator;

        private Type PluginType
        {
            get { return _plugin ?? (_plugin = AccessTools.TypeByName("ForesightForge.ForesightForgePlugin")); }
        }

        private Type Simulator
        {
            get { return _simulator ?? (_simulator = AccessTools.TypeByName("ForesightForge.UpgradeSimulator")); }
        }

        public bool IsActive(ForgeScan scan)
        {
            // The loaded check comes first, so no reflection happens when the plugin is absent.
            if (!scan.IsLoaded(PluginGuid))
            {
                return false;
            }

            object mode = Mode();
            // The enum value is compared by its name text, so no reference to ForesightForge's own
            // enum type is needed.
            return mode != null && mode.ToString() == "TierScaled";
        }

        public bool TryResolve(ForgeSelection selection, int targetQuality, out UpgradeRules rules, out string problem)
        {
            rules = null;
            MethodInfo getTier = ModReflection.StaticMethod(Simulator, "GetIdolTier");
            MethodInfo evaluate = ModReflection.StaticMethod(Simulator, "EvaluateFailure");
            // The mode is read once here and captured by the failure lambda, so these rules keep
            // this mode even if the setting changes later.
            object mode = Mode();
            if (getTier == null || evaluate == null || mode == null || selection.Idol == null)
            {
                problem = "ForesightForge simulator methods not found";
                return false;
            }

            ItemDrop.ItemData.SharedData shared = selection.Idol.m_itemData.m_shared;
            // The boxed result is cast straight to int, which requires GetIdolTier to return an
            // int.
            int tier = (int)ModReflection.Invoke(getTier, selection.Idol);
            float upgrade = shared.m_upgradeChance;
            float breakChance = shared.m_breakChance;
            // Every roll is evaluated with the same captured upgrade chance, break chance, tier
            // and mode, and the result goes through Map.
            FailureModel failures = FailureModel.Custom(roll =>
                Map(ModReflection.Invoke(evaluate, roll, upgrade, breakChance, tier, mode)),
                1,
                1,
                "ForesightForge TierScaled, idol tier " + tier);
            rules = new UpgradeRules(
                upgrade,
                breakChance,
                shared.m_breakReturnIngreientsAmount,
                selection.Idol.name + " (ForesightForge tier " + tier + ")",
                failures);
            problem = string.Empty;
            return true;
        }

        private object Mode()
        {
            PropertyInfo property = PluginType == null
                ? null
                : AccessTools.Property(PluginType, "EffectiveOutcomeMode");
            // Passing null as the target reads EffectiveOutcomeMode as a static property.
            return property == null ? null : property.GetValue(null, null);
        }

        // Maps ForesightForge's failure type to the core failure kind.
        private static FailureKind Map(object failureType)
        {
            // Any name outside the three known ones throws, so an unrecognised failure type
            // surfaces as an error instead of being mapped silently.
            switch (failureType.ToString())
            {
                case "Break":
                    return FailureKind.Break;
                case "Downgrade":
                    return FailureKind.Downgrade;
                case "NoChange":
                    return FailureKind.NoOp;
                default:
                    throw new InvalidOperationException("Unexpected ForesightForge failure type " + failureType);
            }
        }
    }
}
