// Stand-in for the game's console (its command registry and output), HUD messages, localization,
// version, tooltips and button sounds. The console and the HUD print to standard output.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Terminal
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public delegate List<string> ConsoleOptionsFetcher();

    public void TryRunCommand(string text)
    {
        var args = new ConsoleEventArgs(text, this);
        if (args.Args.Length == 0) return;
        if (commands.TryGetValue(args.Args[0].ToLowerInvariant(), out ConsoleCommand command)) command.RunAction(args);
        else AddString("Unknown command " + args.Args[0]);
    }

    public void AddString(string text) => Console.WriteLine(text);

    public class ConsoleCommand
    {
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action,
            ConsoleOptionsFetcher optionsFetcher = null)
        {
            Command = command;
            Description = description;
            m_action = action;
            m_tabOptionsFetcher = optionsFetcher;
            commands[command.ToLowerInvariant()] = this;
        }

        public string Command { get; }
        public string Description { get; }
        public ConsoleOptionsFetcher m_tabOptionsFetcher;

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public class ConsoleEventArgs
    {
        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }

        public string FullLine { get; }
        public string[] Args { get; }
        public Terminal Context { get; }
    }
}

public class MessageHud
{
    public static readonly MessageHud instance = new MessageHud();

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    // Messages shown since the host last took them.
    public readonly List<string> m_messages = new List<string>();

    /// <summary>
    /// The type is ignored and the localized text is only stored, where the game shows the message
    /// at the top left or in the centre according to the type.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => m_messages.Add(Localization.instance.Localize(text));
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;

    public void SetLanguage(string language) => m_language = language;

    public void AddWord(string key, string text) => m_translations[key] = text;

    // Each $token with a translation is replaced by it; other text stays as it is.
    public string Localize(string text) => Regex.Replace(text, @"\$\w+",
        m => m_translations.TryGetValue(m.Value.Substring(1), out string word) ? word : m.Value);
}

public static class Version
{
    public static readonly string CurrentVersion = "0.221.4";
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
    public string m_topic = string.Empty;
    public string m_text = string.Empty;

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 anchorOffset = default)
    {
        m_topic = topic;
        m_text = text;
    }
}

public class ButtonSfx : MonoBehaviour
{
    public GameObject m_sfxPrefab;
}
