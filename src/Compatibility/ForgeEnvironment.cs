/*
 * Finds the foreign Harmony patches on the forge roll and on crafting, keeping only patches whose
 * owner differs from the given Harmony id. Detect picks the first resolver whose IsActive accepts
 * that scan and falls back to the last one. Every roll patch becomes an Error issue and replaces
 * emulation with ModifiedRollProvider. A crafting patch becomes a Warning unless the chosen
 * resolver's own plugin owns it. The scan, resolver, provider and issues are returned together.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;
using HarmonyLib;

namespace ForgeOracle.Plugin.Compatibility
{
    /// <summary>
    /// What the other mods do to the forge: the rules resolver in force, the provider that can
    /// predict under them, and the issues found on the way.
    /// </summary>
    internal sealed class ForgeEnvironment
    {
        /// <summary>
        /// In order of preference. The vanilla resolver is always active, so it comes last.
        /// </summary>
        private static readonly IRulesResolver[] Resolvers =
        {
            new ForesightForgeRulesResolver(),
            new VanillaRulesResolver()
        };

        /// <summary>
        /// Private, so every instance comes from Detect.
        /// </summary>
        private ForgeEnvironment(ForgeScan scan, IRulesResolver resolver, IForgePredictionProvider provider,
            IReadOnlyList<CompatibilityIssue> issues)
        {
            Scan = scan;
            Resolver = resolver;
            Provider = provider;
            Issues = issues;
        }

        public ForgeScan Scan { get; }
        public IRulesResolver Resolver { get; }
        public IForgePredictionProvider Provider { get; }
        public IReadOnlyList<CompatibilityIssue> Issues { get; }

        public static IReadOnlyList<IRulesResolver> AllResolvers()
        {
            // Returns the static array itself, typed as read-only.
            return Resolvers;
        }

        public static ForgeEnvironment Detect(string harmonyId)
        {
            var scan = new ForgeScan(
                ForeignPatches(AccessTools.Method(typeof(Player), nameof(Player.GetItemUpgradeChance)), harmonyId),
                ForeignPatches(AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.DoCrafting)), harmonyId));

            // The last entry is set first, so resolver has a value even if no candidate reports
            // itself active.
            IRulesResolver resolver = Resolvers[Resolvers.Length - 1];
            foreach (IRulesResolver candidate in Resolvers)
            {
                if (candidate.IsActive(scan))
                {
                    resolver = candidate;
                    break;
                }
            }

            var issues = new List<CompatibilityIssue>();
            // Any foreign code on the roll makes it unpredictable. A patch on crafting only matters
            // when it comes from a mod other than the one whose rules are in force.
            foreach (ForeignPatch patch in scan.RollPatches)
            {
                // Error severity: any patch on the roll counts, whoever owns it.
                issues.Add(new CompatibilityIssue("roll-patch", IssueSeverity.Error, patch.Owner,
                    patch.Owner + " patches the forge roll (" + patch + ")."));
            }
            foreach (ForeignPatch patch in scan.CraftPatches)
            {
                // A crafting patch owned by the chosen resolver's PluginGuid adds nothing; the
                // same patch under another resolver adds a Warning, which makes
                // RollEmulationProvider report Unverified.
                if (patch.Owner != resolver.PluginGuid)
                {
                    issues.Add(new CompatibilityIssue("craft-patch", IssueSeverity.Warning, patch.Owner,
                        patch.Owner + " patches crafting (" + patch + "); the outcome may differ."));
                }
            }

            // Roll patches decide the provider; crafting warnings only lower its confidence.
            IForgePredictionProvider provider = scan.RollPatches.Count > 0
                ? new ModifiedRollProvider()
                : new RollEmulationProvider(resolver.Id, resolver.DisplayName);
            return new ForgeEnvironment(scan, resolver, provider, issues);
        }

        private static List<ForeignPatch> ForeignPatches(MethodBase method, string harmonyId)
        {
            var found = new List<ForeignPatch>();
            // An unresolved method or one with no Harmony patches gives an empty list.
            HarmonyLib.Patches info = method == null ? null : Harmony.GetPatchInfo(method);
            if (info == null)
            {
                return found;
            }

            // Covers all four patch kinds, so a transpiler or finalizer counts the same as a
            // prefix.
            Add(found, info.Prefixes, "prefix", method, harmonyId);
            Add(found, info.Postfixes, "postfix", method, harmonyId);
            Add(found, info.Transpilers, "transpiler", method, harmonyId);
            Add(found, info.Finalizers, "finalizer", method, harmonyId);
            return found;
        }

        private static void Add(List<ForeignPatch> found, IEnumerable<Patch> patches, string kind, MethodBase method,
            string harmonyId)
        {
            foreach (Patch patch in patches)
            {
                // Patches owned by harmonyId are skipped, so the caller's own patches are never
                // reported.
                if (patch.owner != harmonyId)
                {
                    found.Add(new ForeignPatch(patch.owner, method.DeclaringType.Name + "." + method.Name, kind));
                }
            }
        }
    }

    /// <summary>
    /// The foreign Harmony patches on the two forge methods, and which plugins are loaded.
    /// </summary>
    internal sealed class ForgeScan
    {
        public ForgeScan(IReadOnlyList<ForeignPatch> rollPatches, IReadOnlyList<ForeignPatch> craftPatches)
        {
            RollPatches = rollPatches;
            CraftPatches = craftPatches;
        }

        public IReadOnlyList<ForeignPatch> RollPatches { get; }
        public IReadOnlyList<ForeignPatch> CraftPatches { get; }

        public bool IsLoaded(string guid)
        {
            // Read when called, not when the scan was taken, so a plug-in loaded later is seen.
            return Chainloader.PluginInfos.ContainsKey(guid);
        }
    }

    internal sealed class ForeignPatch
    {
        public ForeignPatch(string owner, string method, string kind)
        {
            Owner = owner;
            Method = method;
            Kind = kind;
        }

        public string Owner { get; }
        public string Method { get; }
        public string Kind { get; }

        public override string ToString()
        {
            // For example "some.mod postfix on Player.GetItemUpgradeChance".
            return Owner + " " + Kind + " on " + Method;
        }
    }
}
