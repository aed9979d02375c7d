/*
 * Registers one console command, forgeoracle, whose first argument picks a subcommand. Run
 * lowercases that argument, using status when none is given, and passes it to Execute. Execute
 * builds a fresh StatusReport per call and either returns its lines or changes runtime state and
 * returns a one-line confirmation. Run writes every returned line to the console. Any exception
 * from Execute, or from enumerating its lines, goes to the log in full, and only its message is
 * echoed to the console.
 */
using System.Collections.Generic;
using BepInEx.Logging;

namespace ForgeOracle.Plugin.Diagnostics
{
    // The `forgeoracle` console command.
    internal static class ConsoleCommands
    {
        /// <summary>
        /// This one list feeds the help text, the autocompletion options and the unknown-subcommand
        /// reply, so a new case in Execute should also be listed here.
        /// </summary>
        static readonly string[] Subcommands =
        {
            "status", "item", "predict", "providers", "history",
            "selftest", "refresh", "debug", "reload", "resetpanel"
        };

        public static void Register(PluginRuntime runtime, ManualLogSource log)
        {
            // The options fetcher hands out a new copy of the list on each call, so changes made
            // by a caller never reach Subcommands.
            new Terminal.ConsoleCommand(
                "forgeoracle",
                "[" + string.Join("|", Subcommands) + "] Forge Oracle diagnostics",
                (Terminal.ConsoleEventArgs args) => Run(runtime, args, log),
                optionsFetcher: delegate { return new List<string>(Subcommands); });
        }

        static void Run(PluginRuntime runtime, Terminal.ConsoleEventArgs args, ManualLogSource log)
        {
            // Args[0] is the command word itself. For example, "forgeoracle HISTORY" selects
            // "history", and a bare "forgeoracle" selects "status".
            string sub = args.Args.Length > 1 ? args.Args[1].ToLowerInvariant() : "status";
            try
            {
                // Enumeration happens inside the try, so an exception raised while the lines are
                // being produced is caught too, not just one raised by the Execute call.
                foreach (string line in Execute(runtime, sub, args.Args))
                {
                    args.Context.AddString(line);
                }
            }
            catch (System.Exception e)
            {
                log.LogError(string.Format("forgeoracle {0}: {1}", sub, e));
                args.Context.AddString("forgeoracle: " + e.Message);
            }
        }

        static IEnumerable<string> Execute(PluginRuntime runtime, string sub, string[] args)
        {
            var report = new StatusReport(runtime);
            switch (sub)
            {
                case "status": return report.Status();
                case "item": return report.Item();
                case "predict":
                {
                    int count;
                    // For example, "forgeoracle predict 3" passes 3. A missing or non-integer
                    // third argument falls back to 5.
                    return report.Predict(args.Length > 2 && int.TryParse(args[2], out count) ? count : 5);
                }
                case "providers": return report.Providers();
                case "history": return report.History();
                case "selftest": return SelfTest(runtime);
                case "refresh":
                    runtime.Controller.Refresh();
                    return new[] { "forgeoracle: prediction refreshed" };
                case "debug": return Toggle(runtime);
                case "reload":
                    runtime.Config.Reload();
                    return new[] { "forgeoracle: configuration reloaded" };
                case "resetpanel":
                    runtime.Config.ResetPanel();
                    return new[] { "forgeoracle: panel position reset" };
                default:
                    return new[] { "forgeoracle: unknown subcommand. Try: " + string.Join(", ", Subcommands) };
            }
        }

        /// <summary>
        /// The new result is stored before the refresh, so the refreshed prediction already sees
        /// the new self-test outcome.
        /// </summary>
        static IEnumerable<string> SelfTest(PluginRuntime runtime)
        {
            runtime.Rng = RngSelfTest.Run();
            runtime.Controller.Refresh();
            return new[] { "forgeoracle: RNG self-test " + runtime.Rng };
        }

        static IEnumerable<string> Toggle(PluginRuntime runtime)
        {
            // The reply reads the value back after the flip, so it reports the state now in
            // effect.
            runtime.Config.DebugLogging.Value = !runtime.Config.DebugLogging.Value;
            return new[] { "forgeoracle: debug logging " + (runtime.Config.DebugLogging.Value ? "on" : "off") };
        }
    }
}
