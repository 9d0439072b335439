// The example host: does what the mod loader and the game do, and no more. It sets up a small
// stand-in world (a local player who hosts, item, creature and piece prefabs), creates the plug-in
// on a GameObject, then runs one frame for each line of standard input:
//   a game console line | key NAME | click TEXT | type TEXT | screen
using System;
using System.Collections.Generic;
using CyriBex.Cheats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyriBex.Example
{
    public static class Program
    {
        public static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null) Run(line);
        }

        /// <summary>The world, then the plug-in as the mod loader creates it, then the first frame.</summary>
        public static void Start()
        {
            World();
            new GameObject("BepInEx").AddComponent<CheatsPlugin>();
            UnityHost.Frame();
        }

        /// <summary>One input line, then one frame.</summary>
        public static void Run(string line)
        {
            line = line.Trim();
            if (line.StartsWith("key ")) UnityHost.Press(Enum.Parse<KeyCode>(line.Substring(4), true));
            else if (line.StartsWith("click ")) Click(line.Substring(6));
            else if (line.StartsWith("type ")) Type(line.Substring(5));
            else if (line == "screen") Print();
            else if (line.Length > 0) Terminal.TryRunCommand(line);
            UnityHost.Frame();
        }

        /// <summary>The game's managers, the prefabs under an inactive holder, and the hosting player.</summary>
        private static void World()
        {
            new ZDOMan(1L);
            new ZRoutedRpc();
            GameObject game = new GameObject("Game");
            game.AddComponent<ZNet>();
            ZNetScene scene = game.AddComponent<ZNetScene>();
            ObjectDB db = game.AddComponent<ObjectDB>();
            game.AddComponent<Game>();
            game.AddComponent<ZoneSystem>();
            game.AddComponent<EnvMan>();
            game.AddComponent<MessageHud>();
            game.AddComponent<Hud>();
            game.AddComponent<Minimap>();

            GameObject holder = new GameObject("Prefabs");
            holder.SetActive(false);
            foreach (string name in new[] { "Wood", "Stone", "Coins" })
            {
                GameObject item = Prefab(holder, name);
                ItemDrop drop = item.AddComponent<ItemDrop>();
                drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
                drop.m_itemData.m_shared.m_maxStackSize = 50;
                scene.m_prefabs.Add(item);
                db.m_items.Add(item);
            }
            foreach (string name in new[] { "Boar", "Greydwarf" })
            {
                GameObject creature = Prefab(holder, name);
                creature.AddComponent<Humanoid>().m_name = "$enemy_" + name.ToLowerInvariant();
                if (name == "Boar") { creature.AddComponent<MonsterAI>(); creature.AddComponent<Tameable>(); }
                else creature.AddComponent<MonsterAI>();
                scene.m_prefabs.Add(creature);
            }
            GameObject wall = Prefab(holder, "wood_wall");
            wall.AddComponent<Piece>();
            wall.AddComponent<WearNTear>();
            scene.m_prefabs.Add(wall);

            GameObject player = new GameObject("Player");
            player.AddComponent<ZNetView>();
            Player.m_localPlayer = player.AddComponent<Player>();
            Player.m_localPlayer.m_name = "Ann";
        }

        private static GameObject Prefab(GameObject holder, string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform);
            prefab.AddComponent<ZNetView>();
            return prefab;
        }

        /// <summary>Active objects in screen order: each root's hierarchy depth first.</summary>
        private static IEnumerable<(Transform Node, int Depth)> Shown()
        {
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (root.parent == null)
                    foreach (var node in Walk(root, 0)) yield return node;
        }

        private static IEnumerable<(Transform, int)> Walk(Transform node, int depth)
        {
            if (!node.gameObject.activeInHierarchy) yield break;
            yield return (node, depth);
            foreach (Transform child in node)
                foreach (var below in Walk(child, depth + 1)) yield return below;
        }

        private static string Label(Component control)
        {
            foreach (TMP_Text text in control.GetComponentsInChildren<TMP_Text>())
                if (text.GetComponentInParent<Selectable>() == control) return text.text;
            return "";
        }

        private static void Click(string label)
        {
            foreach (var (node, _) in Shown())
            {
                Selectable control = node.GetComponent<Selectable>();
                if ((control is Button || control is Toggle) && control.interactable && Label(control) == label)
                {
                    if (control is Button button) button.onClick.Invoke();
                    else ((Toggle)control).isOn = !((Toggle)control).isOn;
                    return;
                }
            }
            Console.WriteLine("no button: " + label);
        }

        private static void Type(string text)
        {
            TMP_InputField field = null;
            foreach (var (node, _) in Shown())
                if (field == null && node.GetComponent<TMP_InputField>() is TMP_InputField found && found.interactable) field = found;
            if (field == null) { Console.WriteLine("no text field"); return; }
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        private static void Print()
        {
            foreach (var (node, depth) in Shown())
            {
                string pad = new string(' ', depth * 2);
                Selectable control = node.GetComponent<Selectable>();
                if (control is Button) Console.WriteLine(pad + "[" + Label(control) + "]" + (control.interactable ? "" : " (off)"));
                else if (control is Toggle toggle) Console.WriteLine(pad + (toggle.isOn ? "[x] " : "[ ] ") + Label(control) + (control.interactable ? "" : " (off)"));
                else if (control is TMP_InputField field) Console.WriteLine(pad + "<" + field.text + ">");
                else if (node.GetComponent<TMP_Text>() is TMP_Text text && node.GetComponentInParent<Selectable>() == null && text.text.Length > 0)
                    Console.WriteLine(pad + text.text);
            }
        }
    }
}
