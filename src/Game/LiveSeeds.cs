using System.Collections.Generic;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Items;
using ForgeOracle.Core.Prediction;

namespace ForgeOracle.Plugin.Game
{
    // Read-only access to a player's m_itemUpgradeSeeds, kept in one place so
    // every reader sees the same "stored seed, or name-derived fallback" view.
    internal static class LiveSeeds
    {
        public static bool TryGet(Player player, int key, out int seed)
        {
            Dictionary<int, int> map = player.m_itemUpgradeSeeds;
            // When there is no seed map at all, it is treated like a missing key: false, with seed
            // set to 0.
            if (map == null)
            {
                seed = 0;
                return false;
            }

            return map.TryGetValue(key, out seed);
        }

        public static int Count(Player player)
        {
            return player.m_itemUpgradeSeeds != null ? player.m_itemUpgradeSeeds.Count : 0;
        }

        public static SeedSnapshot Snapshot(Player player, ItemIdentity item, int currentQuality, int count)
        {
            return SeedSnapshot.Capture(
                ForgeContext.KeysFor(item, currentQuality, count),
                (int key, out int seed) => TryGet(player, key, out seed));
        }

        // The seed vanilla itself would use for the next attempt: the stored
        // value when one exists, otherwise the deterministic first-attempt
        // seed from the character name.
        public static int? EffectiveSeed(Player player, int key, out bool stored)
        {
            int value;
            stored = TryGet(player, key, out value);
            // A stored seed always takes precedence over the name-derived one.
            if (stored)
            {
                return value;
            }

            string name = player.GetPlayerName();
            // An empty name means the character name is not known yet, so no seed is returned
            // rather than a seed derived from "".
            return name.Length != 0 ? UpgradeKeys.InitialSeed(name, key) : null;
        }
    }
}
