namespace ForgeOracle.Core.Random
{
    // A managed copy of UnityEngine.Random's Xorshift128. The plug-in's self-test checks it against
    // Unity itself.
    public sealed class UnityXorShift128
    {
        private uint _x, _y, _z, _w;

        // The same state as Random.InitState(seed): each word comes from the one before it.
        public static UnityXorShift128 FromSeed(int seed)
        {
            var rng = new UnityXorShift128();
            unchecked
            {
                rng._x = (uint)seed;
                rng._y = rng._x * 1812433253u + 1u;
                rng._z = rng._y * 1812433253u + 1u;
                rng._w = rng._z * 1812433253u + 1u;
            }
            return rng;
        }

        public uint NextUInt()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
            return _w;
        }

        // Random.value: the low 23 bits over 2^23 - 1, so both 0 and 1 can come out.
        public float NextFloat() => (NextUInt() & 0x7FFFFF) / 8388607f;

        public int Range(int min, int max) => unchecked(min + (int)(NextUInt() % (uint)(max - min)));
    }
}
