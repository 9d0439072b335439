// Stand-in for the game's console (Terminal): its registered commands, running a typed line, and printed text, which goes to standard output.
using System;
using System.Collections.Generic;

public class Terminal
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public sealed class ConsoleCommand
    {
        public readonly string Command;
        public readonly string Description;
        public readonly ConsoleEvent Action;

        /// <summary>Made commands are registered with the console at once, replacing one of the same name.</summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Command = command;
            Description = description;
            Action = action;
            commands[command] = this;
        }
    }

    public sealed class ConsoleEventArgs
    {
        /// <summary>The typed words, the command name first.</summary>
        public readonly string[] Args;
        public readonly string FullLine;
        public readonly Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }
    }

    /// <summary>Whether the developer commands are on.</summary>
    public static bool m_cheat;

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    private static readonly Terminal Shared = new Terminal();

    static Terminal()
    {
        new ConsoleCommand("help", "Lists the commands", args =>
        {
            List<string> names = new List<string>(commands.Keys);
            names.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names) args.Context.AddString(name + " " + commands[name].Description);
        });
    }

    /// <summary>Prints a line (or lines) in the console.</summary>
    public void AddString(string text) => Console.Out.WriteLine(text);

    /// <summary>Runs the line as typed: its first word (up to a space or ";") names the command.
    /// An unknown name is told; a command that throws has the error printed, and the console goes on.</summary>
    public static void TryRunCommand(string line)
    {
        string name = (line ?? "").Trim().Split(' ', ';')[0];
        if (name.Length == 0) return;
        if (!commands.TryGetValue(name, out ConsoleCommand command))
        {
            Shared.AddString("Unknown command: " + name);
            return;
        }
        try { command.Action(new ConsoleEventArgs(line.Trim(), Shared)); }
        catch (Exception exception) { Console.Error.WriteLine(exception); }
    }
}
