using System.Collections.Generic;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin;
using ForgeOracle.Plugin.Game;
using ForgeOracle.Plugin.Prediction;

namespace ForgeOracle.Plugin.Diagnostics
{
    // Records forge attempts: the prediction made before each one, the actual
    // roll and the observed outcome, keeping the most recent ones.
    internal sealed class AttemptRecorder
    {
        /// <summary>
        /// The history keeps the newest observations first. Once it holds 50, the oldest entry is
        /// dropped.
        /// </summary>
        const int Capacity = 50;

        readonly BepInEx.Logging.ManualLogSource _log;
        readonly LinkedList<AttemptObservation> _history = new LinkedList<AttemptObservation>();

        PendingAttempt _pending;

        public AttemptRecorder(BepInEx.Logging.ManualLogSource log)
        {
            _log = log;
        }

        public IEnumerable<AttemptObservation> History { get { return _history; } }

        public int Total { get; private set; }

        public int Matched { get; private set; }

        public void Begin(InventoryGui gui, Player player, PredictionPipeline pipeline)
        {
            // Any earlier pending attempt is discarded first, so a Begin that returns early never
            // leaves a stale attempt to be closed by the next End.
            _pending = null;

            ForgeSelection selection;
            if (ForgeSelection.FromCraft(gui, player, out selection) != SelectionState.Ready ||
                selection == null)
            {
                return;
            }

            // Only one step is predicted, because the attempt tests just the next roll.
            PredictionResult predicted = pipeline.Predict(selection, 1);
            var observation = new AttemptObservation(
                selection.Recipe.m_item.gameObject.name,
                selection.CurrentQuality,
                predicted);
            // Counts are taken before the attempt so that Classify can compare them with the
            // counts afterwards.
            _pending = new PendingAttempt(selection, observation, CountByQuality(player, selection));
        }

        // Records the roll vanilla drew, the seed now stored for the next
        // attempt, and the idol chances at that moment.
        public void OnRoll(Player player, int hash, float roll)
        {
            // Rolls drawn for any other player are ignored.
            if (_pending == null || player != _pending.Selection.Player)
            {
                return;
            }

            AttemptObservation observation = _pending.Observation;
            observation.ActualRoll = roll;
            int seed;
            // This is read after the roll, so the value under this key is the seed stored for the
            // next attempt.
            observation.ActualNextSeed = LiveSeeds.TryGet(player, hash, out seed)
                ? seed
                : null;

            if (_pending.Selection.Idol != null)
            {
                observation.SuccessAtRoll = _pending.Selection.Idol.m_itemData.m_shared.m_upgradeChance;
                observation.BreakAtRoll = _pending.Selection.Idol.m_itemData.m_shared.m_breakChance;
            }
        }

        public void End(Player player)
        {
            PendingAttempt pending = _pending;
            // The pending attempt is cleared before any check, so each Begin is closed at most
            // once.
            _pending = null;

            // The roll is the signal that the vanilla attempt ran.
            if (pending == null || !pending.Observation.ActualRoll.HasValue)
            {
                return;
            }

            Classify(pending, CountByQuality(player, pending.Selection));
            Store(pending.Observation);
        }

        // The highest item quality whose count grew during the attempt, counting
        // the upgraded copy as consumed, is the observed outcome: a success grows
        // a higher quality, no change keeps the copy, a level loss grows a lower
        // quality, and a destroyed item grows none.
        static void Classify(PendingAttempt pending, int[] after)
        {
            int before = pending.Selection.CurrentQuality;

            // The scan starts at the highest quality so that a success wins over any lower count
            // change. With before = 2 and the copy counted as consumed, it works like this: a gain
            // at q3 gives Success, a q2 count left unchanged gives NoChange, a gain at q1 gives
            // LevelLoss, and no gain at all gives Destroyed.
            for (int quality = after.Length - 1; quality >= 0; quality--)
            {
                int delta = after[quality] - pending.CountsBefore[quality]
                            + (quality == before ? 1 : 0);
                if (delta <= 0)
                {
                    continue;
                }

                pending.Observation.ObservedQuality = quality;
                pending.Observation.Observed = quality > before ? PredictionStatus.Success
                                             : quality == before ? PredictionStatus.NoChange
                                             : PredictionStatus.LevelLoss;
                return;
            }

            pending.Observation.Observed = PredictionStatus.Destroyed;
        }

        void Store(AttemptObservation observation)
        {
            Total++;
            // Matched counts only full matches. Attempts that were not predicted still add to
            // Total.
            if (observation.Matches)
            {
                Matched++;
            }

            _history.AddFirst(observation);
            while (_history.Count > Capacity)
            {
                _history.RemoveLast();
            }

            string line = "[Validation] " + observation;
            // A warning is logged only for a known prediction that missed. Unpredicted attempts
            // are logged as info.
            if (observation.Predicted.IsKnown && !observation.Matches)
            {
                _log.LogWarning(line);
            }
            else
            {
                _log.LogInfo(line);
            }
        }

        static int[] CountByQuality(Player player, ForgeSelection selection)
        {
            // Indexes run from 0 to TargetQuality. Qualities above the target are never counted.
            var counts = new int[selection.TargetQuality + 1];
            // Items are counted by shared name, so every copy of this item in the inventory
            // contributes to the counts.
            string name = selection.Item.m_shared.m_name;
            for (int quality = 0; quality < counts.Length; quality++)
            {
                counts[quality] = player.GetInventory().CountItems(name, quality);
            }

            return counts;
        }

        // The selection and the prediction made when the attempt began,
        // plus how many of each quality the player carried at that moment.
        sealed class PendingAttempt
        {
            public PendingAttempt(ForgeSelection selection, AttemptObservation observation, int[] countsBefore)
            {
                Selection = selection;
                Observation = observation;
                CountsBefore = countsBefore;
            }

            public ForgeSelection Selection { get; }
            public AttemptObservation Observation { get; }
            public int[] CountsBefore { get; }
        }
    }
}
