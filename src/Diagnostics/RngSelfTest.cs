/*
 * Checks that the managed roll code reproduces UnityEngine.Random. For each seed, Unity is seeded,
 * its first value and a following Range draw are read, and both are compared with
 * UpgradeRoll.FromSeed's Roll and NextSeed. Run counts mismatches, keeps the text of the first
 * one, and restores Unity's global random state afterwards. RngSelfTestResult carries the counts,
 * decides Passed, and turns itself into an RngProfile whose text is the summary from ToString.
 */
using System.Collections.Generic;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Core.Random;

namespace ForgeOracle.Plugin.Diagnostics
{
    // Compares the managed UnityXorShift128 against the actual UnityEngine.Random
    // sequence.
    internal sealed class RngSelfTestResult
    {
        public RngSelfTestResult(bool ran, int samples, int mismatches, string detail)
        {
            Ran = ran;
            Samples = samples;
            Mismatches = mismatches;
            Detail = detail;
        }

        public bool Ran { get; }
        public int Samples { get; }
        public int Mismatches { get; }
        public string Detail { get; }

        /// <summary>
        /// Skipped has Ran false, so it never passes. A run with zero samples fails as well.
        /// </summary>
        public bool Passed { get { return Ran && Samples > 0 && Mismatches == 0; } }

        // The self-test outcome as an RNG profile.
        public RngProfile ToProfile()
        {
            return new RngProfile(Passed, ToString());
        }

        /// <summary>
        /// For example, 256 samples with 2 mismatches give "254/256 seeds match Unity (seed …)",
        /// naming the first failing seed. A clean run ends with "(all equal)".
        /// </summary>
        public override string ToString()
        {
            return Ran
                ? string.Format("{0}/{1} seeds match Unity ({2})", Samples - Mismatches, Samples, Detail)
                : "not run (" + Detail + ")";
        }

        public static RngSelfTestResult Skipped { get; } =
            new RngSelfTestResult(false, 0, 0, "disabled in config");
    }

    // Verifies against UnityEngine's actual output over negative, boundary and
    // ordinary integer seeds.
    internal static class RngSelfTest
    {
        // Edge cases first, then a deterministic spread so a pass is not just "0 worked".
        static readonly int[] EdgeSeeds = { 0, 1, -1, int.MinValue, int.MaxValue, 99999998, 12345678 };

        public static RngSelfTestResult Run()
        {
            // InitState overwrites the global generator the game also draws from. The finally
            // block puts it back even when a comparison throws.
            var saved = UnityEngine.Random.state;
            int mismatches = 0;
            string firstDetail = "all equal";
            List<int> seeds = Seeds();
            try
            {
                foreach (int seed in seeds)
                {
                    string detail;
                    if (!Matches(seed, out detail))
                    {
                        // The post-increment tests the count before adding one, so only the first
                        // mismatch's detail is kept.
                        if (mismatches++ == 0)
                        {
                            firstDetail = detail;
                        }
                    }
                }
            }
            finally
            {
                UnityEngine.Random.state = saved;
            }

            // Ran is true whenever the loop finishes, whatever the mismatch count. Passed then
            // decides on the mismatches.
            return new RngSelfTestResult(true, seeds.Count, mismatches, firstDetail);
        }

        static bool Matches(int seed, out string detail)
        {
            // The draw order matters: value first, then Range from the advanced state, matching
            // the roll and then the next seed on the managed side. Both are compared with exact
            // equality.
            UnityEngine.Random.InitState(seed);
            float unityValue = UnityEngine.Random.value;
            int unityInt = UnityEngine.Random.Range(0, 99999999);

            UpgradeRoll managed = UpgradeRoll.FromSeed(seed);
            detail = string.Format(
                "seed {0}: unity {1:R}/{2}, managed {3:R}/{4}",
                seed, unityValue, unityInt, managed.Roll, managed.NextSeed);
            // The next seed in the chain must match as well as the roll.
            return unityValue == managed.Roll && unityInt == managed.NextSeed;
        }

        static List<int> Seeds()
        {
            var seeds = new List<int>(EdgeSeeds);
            // A fixed seed makes the generated list the same on every run. The loop tops the seven
            // edge seeds up to 256. The unchecked uint-to-int cast turns values above int.MaxValue
            // into negatives, so negative seeds are covered too.
            var stream = UnityXorShift128.FromSeed(20261028);
            while (seeds.Count < 256)
            {
                seeds.Add((int)stream.NextUInt());
            }

            return seeds;
        }
    }
}
