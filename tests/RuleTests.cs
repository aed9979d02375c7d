/*
 * Checks the upgrade rules and prediction branches in two ways. Pure tests build UpgradeRules,
 * RollEmulationProvider and ForgePredictionService from the statically imported World helpers
 * (Sword at quality 2, Rules, Context) and compare statuses, lost levels and seeds against fixed
 * rolls and per-target-quality rule tables. End-to-end tests create a World, change host or
 * runtime state, then run example commands and search the compact text, the detail panel or
 * command output for the expected wording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Items;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Plugin.Diagnostics;
using ForgeOracle.Plugin.Prediction;
using Xunit;
using static ForgeOracle.Tests.World;

namespace ForgeOracle.Tests;

// The rules and branches the jobs rest on.
public sealed class RuleTests
{
    // Success below 0.6, no change from 0.6 up to the break band, destroyed from 1 - 0.1 on.
    [Theory]
    [InlineData(0.6f, -1, PredictionStatus.Success)]
    [InlineData(0.6f, 0, PredictionStatus.NoChange)]
    [InlineData(0.9f, -1, PredictionStatus.NoChange)]
    [InlineData(0.9f, 0, PredictionStatus.Destroyed)]
    public void Vanilla_outcome_at_the_thresholds(float threshold, int ulps, PredictionStatus expected)
    {
        // BitDecrement gives the largest float below the threshold, so each -1 row tests just
        // under a boundary and each 0 row tests the boundary itself: with success 0.6 and break
        // 0.1, exactly 0.6 is no change and exactly 0.9 is destroyed.
        float roll = ulps < 0 ? MathF.BitDecrement(threshold) : threshold;
        Assert.Equal(expected, Rules(0.6f, 0.1f).Outcome(roll, 2, out int lost));
        Assert.Equal(0, lost);
    }

    // A custom downgrade of two levels never goes below quality 1; with nothing to lose it is no change.
    [Theory]
    [InlineData(4, PredictionStatus.LevelLoss, 2)]
    [InlineData(2, PredictionStatus.LevelLoss, 1)]
    [InlineData(1, PredictionStatus.NoChange, 0)]
    public void Custom_downgrade_stops_at_the_floor(int quality, PredictionStatus expected, int levels)
    {
        // A success chance of 0.5 and no break chance make the roll of 0.7 a failure, which this
        // model always turns into a downgrade: quality 4 loses 2, quality 2 loses only 1, quality
        // 1 loses nothing.
        var rules = Rules(0.5f, 0f, FailureModel.Custom(_ => FailureKind.Downgrade, 2, 1, "down"));
        Assert.Equal(expected, rules.Outcome(0.7f, quality, out int lost));
        Assert.Equal(levels, lost);
    }

    [Fact]
    public void Progression_marks_rows_after_a_failure_and_stops_where_the_rules_end()
    {
        int key3 = UpgradeKeys.ComputeKey(Sword, 3);
        // Only the key for quality 3 reports a stored seed (1234); the callback returns false for
        // every other key.
        var seeds = SeedSnapshot.Capture(ForgeContext.KeysFor(Sword, 2, 5), (int key, out int seed) =>
        {
            seed = 1234;
            return key == key3;
        });
        // Target 3 always succeeds, 4 never does and 5 always does, so row two fails without
        // breaking and row three is marked conditional because a failure precedes it.
        var rules = new Dictionary<int, UpgradeRules> { [3] = Rules(1f), [4] = Rules(0f), [5] = Rules(1f) };

        var result = new RollEmulationProvider("vanilla", "Vanilla roll").Predict(Context("Astrid", rules, 5, seeds));

        // The five repeated attempts stay unconditional, while the progression stops at three rows
        // because the rules end at quality 5.
        Assert.Equal(5, result.RepeatedAttempts.Count);
        Assert.DoesNotContain(result.RepeatedAttempts, r => r.Conditional);
        Assert.Equal([PredictionStatus.Success, PredictionStatus.NoChange, PredictionStatus.Success],
            result.Progression.Select(r => r.Status));
        Assert.Equal([false, false, true], result.Progression.Select(r => r.Conditional));
        Assert.Equal((1234, SeedOrigin.Stored), (result.Progression[0].Roll.Seed, result.Progression[0].SeedOrigin));
        // With no stored seed for quality 4, the seed comes from the player name and that key.
        Assert.Equal(UpgradeKeys.InitialSeed("Astrid", UpgradeKeys.ComputeKey(Sword, 4)), result.Progression[1].Roll.Seed);
    }

    [Fact]
    public void A_missing_player_name_leaves_the_prediction_unavailable()
    {
        using var w = new World();
        // The detail panel is turned on so the reason text can be read from it.
        w.Host.Player.m_playerName = "";
        w.Config.ShowDetailPanel.Value = true;
        w.Run("select SwordIron");
        Assert.Contains("PREDICTION UNAVAILABLE", w.Compact);
        Assert.Contains("The character name is not available yet.", w.Panel);
    }

    [Fact]
    public void A_provider_that_throws_gives_a_provider_error_and_the_next_provider_answers()
    {
        var context = Context("Astrid", new() { [3] = Rules(0.6f, 0.1f) }, 1);
        var alone = new ForgePredictionService([new Throwing()]).Predict(context);
        Assert.Equal((PredictionStatus.Unknown, UnknownReason.ProviderError, "boom", "kaput"),
            (alone.Status, alone.Reason, alone.ProviderId, alone.Error));

        // Listed first, the throwing provider is passed over and the vanilla provider's result is
        // returned instead.
        var next = new ForgePredictionService([new Throwing(), new RollEmulationProvider("vanilla", "Vanilla")])
            .Predict(context);
        Assert.Equal(("vanilla", PredictionStatus.Destroyed), (next.ProviderId, next.Status));
    }

    [Fact]
    public void A_failed_RNG_self_test_makes_the_prediction_unavailable_with_its_reason()
    {
        using var w = new World();
        // A failed self-test result replaces the runtime's own, and the status command then
        // reports the next attempt as unverified with RngMismatch.
        w.Runtime.Rng = new RngSelfTestResult(true, 256, 3, "seed 0: unity 0.5/1, managed 0.4/1");
        w.Config.ShowDetailPanel.Value = true;
        w.Run("select SwordIron");
        Assert.Contains("PREDICTION UNAVAILABLE", w.Compact);
        Assert.Contains("The RNG self-test failed on this game version.", w.Panel);
        Assert.Contains("Next attempt: Unknown, confidence Unverified RngMismatch", w.Run("forgeoracle status"));
    }

    [Fact]
    public void A_quality_change_on_the_same_item_changes_the_key_and_recomputes()
    {
        using var w = new World();
        w.Run("select ShieldBronzeBuckler");
        Assert.Contains("NEXT UPGRADE: SUCCESS", w.Compact);
        var before = SelectionKey.Read(w.Host.Gui, w.Host.Player, 0, 0, 0);
        // Raising the quality changes the selection key but keeps SameRecipe true, and the next
        // approach shows a new result.
        w.Host.Gui.m_selectedRecipe.ItemData.m_quality = 2;
        var after = SelectionKey.Read(w.Host.Gui, w.Host.Player, 0, 0, 0);
        Assert.False(after.Equals(before));
        Assert.True(after.SameRecipe(before));
        w.Run("approach");
        Assert.Contains("NEXT UPGRADE: NO CHANGE", w.Compact);
    }

    /// <summary>
    /// Its Predict always throws, to drive the service's provider-error branch.
    /// </summary>
    sealed class Throwing : IForgePredictionProvider
    {
        public string Id => "boom";
        public string DisplayName => "Boom";
        public PredictionResult Predict(ForgeContext context) => throw new InvalidOperationException("kaput");
    }
}
