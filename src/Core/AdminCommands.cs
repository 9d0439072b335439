/*
 * The admin commands. Add registers a command with the game's console; a typed line (or the
 * cheats window's Run) is split at ";" into a sequence, each part is parsed into an AdminCall and
 * its handler's result text is printed. A ClientLocal command runs here. A Server command runs on
 * the server when ServerRunsCommands says the server has the module: the line goes there by routed
 * RPC, the server checks the sender and runs it, and the result comes back, where Received may
 * turn it into what is shown. Otherwise it runs here. Only a solo player, the host or an admin runs
 * commands. "wait [milliseconds]" holds the rest of its sequence back that long.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyriBex.Core
{
    /// <summary>Where a command's handler runs.</summary>
    public enum AdminSide
    {
        /// <summary>On the side of the player who typed it.</summary>
        ClientLocal,
        /// <summary>On the server, when the server runs the module; else on the player's side.</summary>
        Server,
    }

    public sealed class AdminCommand
    {
        public string Name;
        public string Group;
        public string Usage;
        public AdminSide Side;
        public Func<AdminCall, string> Handler;
        /// <summary>Values for the first argument (the cheats window's option menu), or null.</summary>
        public Func<List<string>> Options;
        /// <summary>Option words that are typed without "=".</summary>
        public string[] BareKeys;
        /// <summary>Turns a result into the text shown, on the side that typed the command; null shows it as it is.</summary>
        public Func<string, string> Received;

        /// <summary>The name as typed into the console.</summary>
        public string Full => Name;
    }

    public static class AdminCommands
    {
        private const string RunRpc = "CyriBex_AdminRun", ResultRpc = "CyriBex_AdminResult";

        private sealed class Sequence
        {
            public Queue<string> Parts;
            public Action<string> Output;
            public long Due;
        }

        private static readonly List<AdminCommand> Commands = new List<AdminCommand>();
        private static readonly List<Sequence> Waiting = new List<Sequence>();
        /// <summary>Requests sent to the server, by id, waiting for their result.</summary>
        private static readonly Dictionary<int, KeyValuePair<AdminCommand, Action<string>>> Sent =
            new Dictionary<int, KeyValuePair<AdminCommand, Action<string>>>();
        private static int _lastId;
        private static ZRoutedRpc _registered;
        private static GameObject _frame;

        /// <summary>Whether the server runs the Server side commands; unset means it does not.</summary>
        public static Func<bool> ServerRunsCommands;

        /// <summary>Raised when the list of commands changed.</summary>
        public static event Action Changed;

        public static IReadOnlyList<AdminCommand> All => Commands;

        public static AdminCommand Find(string name)
            => Commands.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Registers a command (replacing one of the same name) and makes it known to the console.</summary>
        public static AdminCommand Add(string name, string group, string usage, AdminSide side, Func<AdminCall, string> handler,
            Func<List<string>> options = null, string[] bareKeys = null)
        {
            AdminCommand command = new AdminCommand
            {
                Name = name, Group = group, Usage = usage, Side = side, Handler = handler, Options = options, BareKeys = bareKeys,
            };
            Commands.RemoveAll(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            Commands.Add(command);
            new Terminal.ConsoleCommand(name, usage, args => Run(args.FullLine, args.Context.AddString));
            Changed?.Invoke();
            return command;
        }

        /// <summary>Runs a line of one or more ";"-separated commands; output gets each result text.</summary>
        public static void Run(string line, Action<string> output)
        {
            if (!Settings.CanAdmin)
            {
                output(NotAllowed);
                return;
            }
            Continue(new Sequence { Parts = new Queue<string>((line ?? "").Split(';')), Output = output });
        }

        private static string NotAllowed => Lang.T("core.admin_not_allowed", "Only a solo player, host or admin can use cheats.");

        private static void Continue(Sequence sequence)
        {
            while (sequence.Parts.Count > 0)
            {
                string[] words = sequence.Parts.Dequeue().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                AdminCommand command = Find(words[0]);
                if (command == null)
                {
                    sequence.Output(Lang.T("core.admin_unknown", "Unknown command: {0}", words[0]));
                    continue;
                }
                string line = string.Join(" ", words);
                Vector3 origin = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero;
                if (command.Side == AdminSide.Server && ServerRunsCommands != null && ServerRunsCommands() && Routed())
                {
                    ZPackage request = new ZPackage();
                    request.Write(++_lastId);
                    request.Write(line);
                    request.Write(origin);
                    Sent[_lastId] = new KeyValuePair<AdminCommand, Action<string>>(command, sequence.Output);
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), RunRpc, request);
                }
                else Show(command, Execute(command, line, origin), sequence.Output);
                if (!string.Equals(command.Name, "wait", StringComparison.OrdinalIgnoreCase)) continue;
                // wait's own handler does nothing: the rest of the sequence runs on the first frame
                // after the time has passed. A missing or unreadable time waits no time.
                AdminArgs.TryNumber(words.Length > 1 ? words[1] : null, out float milliseconds);
                sequence.Due = Environment.TickCount64 + (long)Math.Max(0f, milliseconds);
                Waiting.Add(sequence);
                if (_frame == null)
                {
                    _frame = new GameObject("CyriBex Admin");
                    UnityEngine.Object.DontDestroyOnLoad(_frame);
                    _frame.AddComponent<AdminFrame>();
                }
                return;
            }
        }

        /// <summary>Continues the sequences whose wait is over.</summary>
        internal static void Frame()
        {
            long now = Environment.TickCount64;
            foreach (Sequence sequence in Waiting.FindAll(s => s.Due <= now))
            {
                Waiting.Remove(sequence);
                Continue(sequence);
            }
        }

        /// <summary>Parses the line (command name first) and runs the handler here.</summary>
        private static string Execute(AdminCommand command, string line, Vector3 origin)
        {
            string[] words = line.Split(' ');
            return command.Handler(new AdminCall(new AdminArgs(new ArraySegment<string>(words, 1, words.Length - 1), command.BareKeys), origin));
        }

        private static void Show(AdminCommand command, string result, Action<string> output)
        {
            if (command.Received != null) result = command.Received(result);
            if (!string.IsNullOrEmpty(result)) output(result);
        }

        /// <summary>Registers the two routed calls with the current network, once per network.</summary>
        private static bool Routed()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null) return false;
            if (rpc != _registered)
            {
                rpc.Register<ZPackage>(RunRpc, OnRun);
                rpc.Register<ZPackage>(ResultRpc, OnResult);
                _registered = rpc;
            }
            return true;
        }

        /// <summary>On the server: runs a sender's command when the sender is the host or an admin, and sends the result back.</summary>
        private static void OnRun(long sender, ZPackage request)
        {
            int id = request.ReadInt();
            string line = request.ReadString();
            Vector3 origin = request.ReadVector3();
            AdminCommand command = Find(line.Split(' ')[0]);
            string result;
            if (!MayRun(sender)) result = NotAllowed;
            else if (command == null) result = Lang.T("core.admin_unknown", "Unknown command: {0}", line.Split(' ')[0]);
            else result = Execute(command, line, origin);
            ZPackage reply = new ZPackage();
            reply.Write(id);
            reply.Write(result ?? "");
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, ResultRpc, reply);
        }

        private static bool MayRun(long sender)
        {
            // The server's own player is the host.
            if (sender == ZDOMan.GetSessionID()) return Settings.CanAdmin;
            ZNetPeer peer = ZNet.instance != null ? ZNet.instance.GetPeer(sender) : null;
            return peer != null && peer.m_socket != null && ZNet.instance.IsAdmin(peer.m_socket.GetHostName());
        }

        /// <summary>On the side that typed the command: shows the server's result.</summary>
        private static void OnResult(long sender, ZPackage reply)
        {
            int id = reply.ReadInt();
            string result = reply.ReadString();
            if (!Sent.TryGetValue(id, out KeyValuePair<AdminCommand, Action<string>> request)) return;
            Sent.Remove(id);
            Show(request.Key, result, request.Value);
        }
    }

    /// <summary>Runs AdminCommands.Frame every frame, for the sequences that wait.</summary>
    internal sealed class AdminFrame : MonoBehaviour
    {
        private void Update() => AdminCommands.Frame();
    }
}
