#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ForgeOracle.Core.Abstractions;
using ForgeOracle.Core.Items;
using ForgeOracle.Core.Prediction;
using ForgeOracle.Example;
using ForgeOracle.Plugin;
using ForgeOracle.Plugin.Configuration;
using TMPro;
using Xunit;

// Harmony patches and the stand-ins' statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ForgeOracle.Tests;

// The example's world with the plug-in loaded, in a fresh working folder, with standard output captured.
sealed class World : IDisposable
{
    readonly string _oldDir = Directory.GetCurrentDirectory();
    readonly TextWriter _oldOut = Console.Out;
    readonly StringWriter _out = new();

    public World()
    {
        Dir = Directory.CreateTempSubdirectory("forgeoracle-").FullName;
        Directory.SetCurrentDirectory(Dir);
        Console.SetOut(_out);
        Host = Host.Start();
    }

    public string Dir { get; }
    public Host Host { get; }
    public PluginRuntime Runtime => ForgeOracleClientPlugin.Runtime;
    public PluginConfig Config => Runtime.Config;

    // Everything printed so far: log lines, console output and the screens.
    public string Output => _out.ToString();

    // Runs the commands as the example does and returns what they printed.
    public string Run(params string[] lines)
    {
        int start = _out.GetStringBuilder().Length;
        foreach (string line in lines) Host.Run(line);
        return _out.ToString().Substring(start);
    }

    public string Compact => Host.Gui.m_recipeDecription.text;

    public string Panel => Host.Panel is { } p && p.gameObject.activeSelf
        ? string.Join("\n", p.GetComponentsInChildren<TMP_Text>(false).Select(t => t.text)) : "";

    public bool Carries(string token) => Host.Player.GetInventory().m_inventory.Any(i => i.m_shared.m_name == token);

    public void Dispose()
    {
        Host.Quit();
        Console.SetOut(_oldOut);
        Directory.SetCurrentDirectory(_oldDir);
        Directory.Delete(Dir, true);
    }

    // Core set-up: the iron sword at +2, rules keyed by target quality.
    public static readonly ItemIdentity Sword = new("SwordIron", "$item_sword_iron", 4);

    public static UpgradeRules Rules(float success, float breakChance = 0f, FailureModel? failure = null)
        => new(success, breakChance, 0.5f, "test", failure ?? FailureModel.Vanilla);

    public static ForgeContext Context(string? name, Dictionary<int, UpgradeRules> rules, int count,
        SeedSnapshot? seeds = null)
        => new(Sword, 2, name, seeds ?? SeedSnapshot.Capture([], Never), rules, new RngProfile(true, "ok"),
            count, []);

    static bool Never(int key, out int seed)
    {
        seed = 0;
        return false;
    }
}
