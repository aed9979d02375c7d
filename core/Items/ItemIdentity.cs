namespace ForgeOracle.Core.Items
{
    // The item an upgrade recipe makes. Its keys are hashed from the prefab name.
    public sealed class ItemIdentity(string prefabName, string nameToken, int maxQuality)
    {
        public string PrefabName { get; } = prefabName;
        public int PrefabHash { get; } = UpgradeKeys.StableHash(prefabName);
        public string NameToken { get; } = nameToken;
        public int MaxQuality { get; } = maxQuality;
    }

    // The hashes the game uses to find the seed of an upgrade attempt.
    public static class UpgradeKeys
    {
        // 32-bit FNV-1a over the string's UTF-16 code units, like the game's stable hash.
        public static int StableHash(string s)
        {
            uint hash = 2166136261u;
            foreach (char c in s)
            {
                hash = unchecked((hash ^ c) * 16777619u);
            }
            return unchecked((int)hash);
        }

        public static int ComputeKey(ItemIdentity item, int targetQuality)
            => unchecked(item.PrefabHash * 31 + targetQuality);

        // The first-attempt seed, used while no seed is stored under the key.
        public static int InitialSeed(string playerName, int key) => StableHash(playerName) ^ key;
    }
}
