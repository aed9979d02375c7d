/*
 * Drives the Forge Oracle client plug-in through scripted host commands such as "select", "click
 * craft", "key F8", "drag" and console lines, then checks the text each step returns, the compact
 * line, the detail panel and the bound config entries. xUnit builds a new JobTests for each test,
 * so every test gets its own World from the field initializer, and Dispose releases it afterwards.
 * One test instead starts the example as a separate dotnet process in batch mode and reads its
 * standard output. Several tests edit the BepInEx config files on disk and then reload them, so
 * the order of writing and reloading matters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using ForesightForge;
using ForgeOracle.Plugin;
using ForgeOracle.Plugin.UI;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ForgeOracle.Tests;

// One test for each job of the plug-in, driven as the example drives it.
public sealed class JobTests : IDisposable
{
    /// <summary>
    /// The HUD text expected when destruction confirmation holds back the first click on an item
    /// predicted to be destroyed.
    /// </summary>
    const string Destroy = "Forge Oracle: the next attempt is predicted to DESTROY this item. Click again to proceed.";
    /// <summary>
    /// The panel notice expected after an attempt while the prediction has not been recomputed.
    /// </summary>
    const string Stale = "Attempt made; select the item again or run 'forgeoracle refresh'.";
    readonly World w = new();

    public void Dispose() => w.Dispose();

    [Fact]
    public void Client_registers_the_command_and_its_patches()
    {
        // The "game 0.221.4" part matches Version.CurrentVersion in the stub.
        Assert.Contains("[Info   :ForgeOracleClient] ForgeOracleClient 1.0.0 loaded (game 0.221.4).", w.Output);
        Assert.True(Terminal.commands.ContainsKey("forgeoracle"));
        // Harmony.GetPatchInfo gives null for a method with no patches, so an unpatched method
        // fails here with a NullReferenceException rather than with a failed Contains.
        foreach (var method in new[] { AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe)),
                     AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.OnCraftPressed)),
                     AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.DoCrafting)),
                     AccessTools.Method(typeof(Player), nameof(Player.GetItemUpgradeChance)) })
            Assert.Contains(ForgeOracleClientPlugin.Guid, Harmony.GetPatchInfo(method).Owners);
    }

    [Fact]
    public async System.Threading.Tasks.Task Batch_mode_process_stays_idle()
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "ForgeOracle.Example.dll");
        // "dotnet x.dll" needs the runtimeconfig.json beside the dll to start, so both files are
        // checked before the process is launched.
        Assert.True(File.Exists(dll) && File.Exists(Path.ChangeExtension(dll, ".runtimeconfig.json")));
        var start = new ProcessStartInfo("dotnet", [dll, "-batchmode"])
            { WorkingDirectory = w.Dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var process = Process.Start(start)!;
        // Reading starts before the wait, so a full stdout pipe cannot block the child while
        // WaitForExit blocks the test.
        var read = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.WriteLine("forgeoracle status");
        // Closing stdin gives the example end of input after its single command.
        process.StandardInput.Close();
        bool exited = process.WaitForExit(60_000);
        // After 60 seconds the whole process tree is killed, so a hung example fails the assertion
        // below instead of stalling the run.
        if (!exited) process.Kill(true);
        Assert.True(exited, "the example did not exit");
        string output = await read;
        // In batch mode the command is expected to stay unregistered and no load line to appear,
        // hence "Unknown command" and the missing "loaded (game".
        Assert.Contains("Headless (server) process: Forge Oracle is client-only and stays idle.", output);
        Assert.Contains("Unknown command forgeoracle", output);
        Assert.DoesNotContain("loaded (game", output);
    }

    [Fact]
    public void Compact_line_shows_the_outcome_the_attempt_then_has()
    {
        var hud = new Dictionary<string, string>
        {
            ["SUCCESS"] = "Upgrade succeeded", ["NO CHANGE"] = "Nothing happened", ["ITEM DESTROYED"] = "The item was destroyed",
        };
        var seen = new HashSet<string>();
        foreach (var (item, attempts) in new[] { ("ShieldBronzeBuckler", 3), ("SwordIron", 1) })
        {
            w.Run("select " + item);
            for (int i = 0; i < attempts; i++)
            {
                // Takes the outcome word between "NEXT UPGRADE: " and the next rich-text tag; an
                // empty match or an unlisted label makes hud[predicted] throw
                // KeyNotFoundException.
                string predicted = Regex.Match(w.Compact, "NEXT UPGRADE: ([A-Z ]+)<").Groups[1].Value;
                seen.Add(predicted);
                Assert.Contains("hud    | " + hud[predicted], w.Run("click craft"));
            }
        }
        // Three buckler attempts and one sword attempt must between them show all three outcomes;
        // other items or counts may not.
        Assert.Equal(3, seen.Count);
    }

    [Fact]
    public void F8_shows_the_panel_and_the_mode_button_switches_the_table()
    {
        w.Run("select SwordIron");
        Assert.Equal("", w.Panel);
        w.Run("key F8");
        // The selected sword is at quality 2, so every row of the default table is an attempt at
        // +3, and a fifth row " 5. +3" must exist.
        Assert.Contains("NEXT ATTEMPTS AT +3", w.Panel);
        Assert.Contains(" 5. +3", w.Panel);
        w.Run("click mode");
        Assert.Equal(ForecastMode.Progression, w.Config.Forecast.Value);
        Assert.Contains("LEVEL BY LEVEL FROM +3", w.Panel);
        // In Progression each row moves up one level: row 1 is +3, row 2 is +4, and with a
        // declared max of 4 no third row can follow.
        Assert.Contains(" 2. +4", w.Panel);
        Assert.DoesNotContain(" 3. +", w.Panel);
    }

    [Fact]
    public void A_predicted_destruction_needs_a_second_click()
    {
        w.Config.ConfirmDestruction.Value = true;
        w.Run("select SwordIron");
        string first = w.Run("click craft");
        Assert.Contains("hud    | " + Destroy, first);
        Assert.DoesNotContain("The item was destroyed", first);
        // The first click only warns, so the sword is still carried; the second click below goes
        // ahead and destroys it.
        Assert.True(w.Carries("$item_sword_iron"));
        Assert.Contains("hud    | The item was destroyed", w.Run("click craft"));
        Assert.False(w.Carries("$item_sword_iron"));
    }

    [Fact]
    public void Sound_plays_once_on_entering_a_predicted_destruction()
    {
        w.Config.EnableSounds.Value = true;
        Assert.DoesNotContain("sound", w.Run("select ShieldBronzeBuckler"));
        // Only entering a predicted destruction plays the sound: selecting the sword does, while
        // F8 and selecting the same sword again do not, so exactly one match is found across the
        // three commands.
        Assert.Single(Regex.Matches(w.Run("select SwordIron", "key F8", "select SwordIron"),
            @"sound  \| sfx_gui_button\(Clone\)"));
    }

    [Fact]
    public void An_attempt_is_logged_as_a_match_and_counted()
    {
        w.Run("select SwordIron");
        // The validation line pairs the predicted outcome of the +2 to +3 attempt with the
        // observed one and marks it MATCH.
        Assert.Matches(@"\[Info   :ForgeOracleClient\] \[Validation\] .* SwordIron \+2->\+3: predicted Destroyed .* => MATCH",
            w.Run("click craft"));
        Assert.Contains("1/1 attempts matched this session", w.Run("forgeoracle history"));
    }

    [Theory]
    [InlineData("status", "Next attempt: Destroyed, confidence Verified")]
    [InlineData("item", "Quality 2 -> 3 (declared max 4)")]
    [InlineData("providers", "vanilla: active=True, loaded=built in")]
    [InlineData("history", "0/0 attempts matched this session")]
    [InlineData("selftest", "forgeoracle: RNG self-test 256/256 seeds match Unity")]
    [InlineData("nonsense", "forgeoracle: unknown subcommand. Try: status, item, predict, providers, history, selftest, refresh, debug, reload, resetpanel")]
    public void Subcommand_prints_its_report(string sub, string line)
    {
        // Every subcommand runs with the quality 2 sword selected and no attempt made, which is
        // why history reads 0/0.
        w.Run("select SwordIron");
        Assert.Contains(line, w.Run("forgeoracle " + sub));
    }

    [Fact]
    public void Predict_chains_the_seeds_and_marks_rows_after_a_failure()
    {
        w.Run("select SwordIron");
        // Groups: 1 is the outcome, 2 the seed going in, 3 the seed stored afterwards, 4 the
        // "(conditional)" mark.
        var rows = Regex.Matches(w.Run("forgeoracle predict 5"),
            @"^  \d+\. \+\d+ (\w+) roll \S+ seed (-?\d+) -> (-?\d+) (\(conditional\))?$", RegexOptions.Multiline);
        Assert.Equal(7, rows.Count);
        // Seeds chain across the first five rows: the seed stored after row i is the one row i+1
        // starts from.
        for (int i = 0; i < 4; i++) Assert.Equal(rows[i].Groups[3].Value, rows[i + 1].Groups[2].Value);
        Assert.DoesNotContain(rows.Take(5), r => r.Groups[4].Success);
        Assert.Equal("Destroyed", rows[5].Groups[1].Value);
        // Row 5 predicts Destroyed and the row after it carries the conditional mark.
        Assert.True(rows[6].Groups[4].Success);
    }

    [Fact]
    public void Debug_logs_every_recompute_that_refresh_forces()
    {
        w.Run("select SwordIron");
        Assert.Contains("forgeoracle: debug logging on", w.Run("forgeoracle debug"));
        string output = w.Run("forgeoracle refresh");
        Assert.Contains("forgeoracle: prediction refreshed", output);
        // With debug on, the recompute that refresh forces is logged with the item, the target
        // level and the outcome.
        Assert.Contains("[Info   :ForgeOracleClient] Predicted SwordIron +3: Destroyed", output);
    }

    [Fact]
    public void Reload_reads_the_edited_file()
    {
        w.Run("select SwordIron");
        string file = Path.Combine(w.Dir, "BepInEx", "config", ForgeOracleClientPlugin.Guid + ".cfg");
        // Replace matches the exact text "ShowCompactPrediction = true"; if the key or its spacing
        // differ, the file is unchanged and the ShowCompact assertion fails.
        File.WriteAllText(file, File.ReadAllText(file).Replace("ShowCompactPrediction = true", "ShowCompactPrediction = false"));
        Assert.Contains("forgeoracle: configuration reloaded", w.Run("forgeoracle reload"));
        Assert.False(w.Config.ShowCompact.Value);
        Assert.DoesNotContain("NEXT UPGRADE", w.Compact);
    }

    [Fact]
    public void Resetpanel_moves_a_dragged_panel_back()
    {
        w.Run("select SwordIron", "key F8");
        // A drag of (40, -30) lands the panel at (52, -30), so the drag is added to a resting
        // position of (12, 0), and the offset is stored in config.
        Assert.Contains("panel  | at (52, -30)", w.Run("drag 40 -30"));
        Assert.Equal(new Vector2(40f, -30f), w.Config.PanelOffset.Value);
        string output = w.Run("forgeoracle resetpanel");
        Assert.Contains("forgeoracle: panel position reset", output);
        // Reset returns the panel to (12, 0) and clears the stored offset to zero.
        Assert.Contains("panel  | at (12, 0)", output);
        Assert.Equal(Vector2.zero, w.Config.PanelOffset.Value);
    }

    [Fact]
    public void Texts_follow_the_game_language_into_Spanish()
    {
        // The language is switched before the item is selected and the panel opened, so both are
        // built with the Spanish texts.
        w.Run("language Spanish", "select SwordIron", "key F8");
        Assert.Contains("PRÓXIMA MEJORA: OBJETO DESTRUIDO", w.Compact);
        Assert.Contains("ORÁCULO DE LA FORJA", w.Panel);
        Assert.Contains("PRÓXIMOS INTENTOS A +3", w.Panel);
    }

    [Fact]
    public void A_foreign_roll_patch_gives_the_modified_label()
    {
        w.Config.ShowDetailPanel.Value = true;
        // The roll patch is in place before selection, so the first prediction already reports the
        // modified forge roll.
        w.Run("patch roll", "select SwordIron");
        Assert.Contains("PREDICTION UNAVAILABLE — MODIFIED FORGE ALGORITHM", w.Compact);
        Assert.Contains("Another mod replaces the forge roll.", w.Panel);
        Assert.Contains("example.luckyforge postfix on Player.GetItemUpgradeChance", w.Run("forgeoracle providers"));
    }

    [Fact]
    public void ForesightForge_TierScaled_rules_are_used_when_loaded()
    {
        w.Config.ShowDetailPanel.Value = true;
        w.Config.ShowExactRoll.Value = true;
        // The refresh follows the load, so the panel is checked after a recompute with
        // ForesightForge present.
        w.Run("select SwordIron", "load foresightforge", "forgeoracle refresh");
        Assert.Contains("Provider: Vanilla roll + ForesightForge TierScaled", w.Panel);
        Assert.Contains("ForesightForge TierScaled, idol tier 1", w.Panel);
        // Roll 0.822 misses by more than halfway to the break band: TierScaled takes a level.
        Assert.Matches(@" 5\. \+3  <color=[^>]+>LEVEL -1<", w.Panel);
        // ForesightForge takes the level in the game too: the buckler's second attempt.
        Assert.Matches(@"predicted LevelLoss .* observed LevelLoss -> q1 .* => MATCH",
            w.Run("select ShieldBronzeBuckler", "click craft", "click craft"));
        // After the LevelLoss attempt the bronze buckler left in the inventory is at quality 1.
        Assert.Equal(1, w.Host.Player.GetInventory().m_inventory.Single(i => i.m_shared.m_name == "$item_shield_bronze").m_quality);
    }

    [Fact]
    public void A_craft_patch_warns_unless_its_mod_rules_are_in_force()
    {
        // In Vanilla mode the vanilla rules are in force, so ForesightForge's own prefix is another mod's.
        string file = Path.Combine(w.Dir, "BepInEx", "config", ForesightForgePlugin.Guid + ".cfg");
        // Written before the load, so ForesightForge reads Vanilla mode when it starts.
        File.WriteAllText(file, "[General]\nOutcomeMode = Vanilla\n");
        w.Run("load foresightforge", "select SwordIron");
        Assert.Contains("Warning craft-patch (com.modauthor.foresightforge)", w.Run("forgeoracle status"));
        Assert.Contains("· UNVERIFIED", w.Compact);
        File.WriteAllText(file, "[General]\nOutcomeMode = TierScaled\n");
        // Reloads ForesightForge's own config through its Chainloader entry, switching it to
        // TierScaled; the refresh in the next step makes the plug-in check the patches again.
        Chainloader.PluginInfos[ForesightForgePlugin.Guid].Instance.Config.Reload();
        Assert.DoesNotContain("craft-patch", w.Run("forgeoracle refresh", "forgeoracle status"));
        Assert.Contains("· VERIFIED", w.Compact);
    }

    [Fact]
    public void Without_RefreshOnStateChanges_the_stale_notice_stays_until_refresh()
    {
        w.Config.RefreshOnStateChanges.Value = false;
        w.Config.ShowDetailPanel.Value = true;
        // With automatic refresh off, neither the attempt nor approaching a station recomputes the
        // prediction, so the stale notice stays.
        w.Run("select ShieldBronzeBuckler", "click craft", "approach");
        Assert.Contains(Stale, w.Panel);
        Assert.Contains("PREDICTION UNAVAILABLE", w.Compact);
        w.Run("forgeoracle refresh");
        Assert.DoesNotContain(Stale, w.Panel);
        // After the manual refresh the buckler's next attempt is predicted as no change.
        Assert.Contains("NEXT UPGRADE: NO CHANGE", w.Compact);
    }
}
