using System;
using System.Reflection;
using BepInEx.Bootstrap;

namespace ForgeOracle.Plugin.Compatibility
{
    /// <summary>
    /// Reaches other mods without referencing them, so a missing mod gives null instead of a load
    /// failure.
    /// </summary>
    internal static class ModReflection
    {
        public static MethodInfo StaticMethod(Type type, string name)
        {
            return type == null
                ? null
                : type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        }

        public static object Invoke(MethodInfo method, params object[] args)
        {
            return method.Invoke(null, args);
        }

        // The loaded plugin's version, or "" when it is not loaded.
        public static string Version(string guid)
        {
            return Chainloader.PluginInfos.TryGetValue(guid, out var info) ? info.Metadata.Version.ToString() : string.Empty;
        }
    }

    internal sealed class KnownMod
    {
        public KnownMod(string guid, string auditedVersion)
        {
            Guid = guid;
            AuditedVersion = auditedVersion;
        }

        public string Guid { get; }

        // The version whose forge code the resolver was written against.
        public string AuditedVersion { get; }
    }

    internal static class KnownMods
    {
        private static readonly KnownMod[] Mods = { new KnownMod("com.modauthor.foresightforge", "1.4.2") };

        public static KnownMod Find(string guid)
        {
            return Array.Find(Mods, mod => mod.Guid == guid);
        }
    }

    internal static class LiveValidation
    {
        /// <summary>
        /// Only the built-in rules have been checked against real attempts in the game.
        /// </summary>
        public static bool IsValidated(string guid)
        {
            return guid.Length == 0;
        }
    }
}
