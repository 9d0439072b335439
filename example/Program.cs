// The example host: does what the mod loader and the game do, and no more. It sets up a small
// stand-in world (a local player who hosts, item, creature and piece prefabs), creates the plug-in
// on a GameObject, then runs one frame for each line of standard input:
//   a game console line | key NAME | click TEXT | type TEXT | screen | build [PIECE]
// (click TEXT #N clicks the Nth one; click <TEXT> focuses the text field showing TEXT, or its hint while empty; type goes to the focused field, else the first.)
using System;
using System.Collections.Generic;
using System.Linq;
using CyriBex.Cheats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyriBex.Example
{
    /// <summary>
    /// Reads one command per line from standard input and drives the plug-in one frame per line.
    /// Main calls Start once: World builds the scene, the game managers and the local player, then
    /// the plug-in component is added and the first frame runs. After that, each line goes to Run,
    /// which dispatches it and then calls UnityHost.Frame. Click, Type and Print all walk the
    /// active hierarchy through Shown, so they see controls in the same depth-first order. Click
    /// with an angle-bracketed label stores a text field in _focused, and Type writes to that field
    /// in preference to the first one found.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Start runs before the loop, so the first frame is done before any input is read;
            // ReadLine returns null at end of input, which ends the loop.
            Start();
            string line;
            while ((line = Console.ReadLine()) != null) Run(line);
        }

        /// <summary>The world, then the plug-in as the mod loader creates it, then the first frame.</summary>
        public static void Start()
        {
            // World runs first so the managers, prefabs and local player already exist when the
            // plug-in component is created and set up.
            World();
            new GameObject("BepInEx").AddComponent<CheatsPlugin>();
            UnityHost.Frame();
        }

        /// <summary>One input line, then one frame.</summary>
        public static void Run(string line)
        {
            // Trimming first keeps leading spaces from turning a known command into a console
            // line. Enum.Parse ignores case, so "key f6" gives KeyCode.F6; an unknown key name
            // throws, and no frame runs for that line.
            line = line.Trim();
            if (line.StartsWith("key ")) UnityHost.Press(Enum.Parse<KeyCode>(line.Substring(4), true));
            else if (line.StartsWith("click ")) Click(line.Substring(6));
            else if (line.StartsWith("type ")) Type(line.Substring(5));
            else if (line == "screen") Print();
            else if (line == "build" || line.StartsWith("build ")) Build(line.Substring(5).Trim());
            else if (line.Length > 0) Terminal.TryRunCommand(line);
            // Every line runs one frame, even an empty one, so a blank line advances time by a
            // frame. "build" alone gives an empty piece name, which leaves placement mode.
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
            // The inventory window's two panels, placed from the screen centre: the player panel
            // 330 above it at 900 by 380, and the container panel 60 below it at 900 by 300.
            GameObject inventory = new GameObject("InventoryGui", typeof(RectTransform));
            inventory.AddComponent<Canvas>();
            InventoryGui gui = inventory.AddComponent<InventoryGui>();
            gui.m_player = Panel(inventory, "Player", new Vector2(0f, 330f), new Vector2(900f, 380f));
            gui.m_container = Panel(inventory, "Container", new Vector2(0f, -60f), new Vector2(900f, 300f));

            // The holder is inactive, so Walk skips every prefab parented under it and Print never
            // lists one. Copies made with Instantiate at the root are active.
            GameObject holder = new GameObject("Prefabs");
            holder.SetActive(false);
            foreach (string name in new[] { "Wood", "Stone", "Coins", "Pickaxe", "Bow", "Arrow", "Staff" })
            {
                // Each item gets a localization key such as "$item_wood" mapped back to "Wood", a
                // stack limit of 50 and a 1 by 1 icon. It is added to both the scene and the
                // object database, so GetPrefab and GetItemPrefab both find it.
                GameObject item = Prefab(holder, name);
                ItemDrop drop = item.AddComponent<ItemDrop>();
                drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
                drop.m_itemData.m_shared.m_maxStackSize = 50;
                drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
                drop.m_itemData.m_shared.m_icons = new[] { Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 100f, 0, SpriteMeshType.FullRect, Vector4.zero) };
                Localization.instance.m_words["$item_" + name.ToLowerInvariant()] = name;
                scene.m_prefabs.Add(item);
                db.m_items.Add(item);
            }
            // The tools and weapons, one to a slot, with the attack each starts: the pickaxe's costs stamina and
            // hits, the bow's takes an arrow, the staff's eitr.
            ItemDrop.ItemData.SharedData Tool(string name, ItemDrop.ItemData.ItemType type, Attack attack)
            {
                // Tool reads the prefab the loop above registered, so it must run after that loop.
                // It overrides the stack limit of 50 with 1 and returns the shared data so the
                // caller can set more fields.
                ItemDrop.ItemData.SharedData shared = scene.GetPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;
                shared.m_itemType = type;
                shared.m_maxStackSize = 1;
                shared.m_attack = attack;
                return shared;
            }
            // Each pickaxe swing costs 10 stamina and deals 10 plain damage plus 30 pickaxe
            // damage.
            ItemDrop.ItemData.SharedData pickaxe = Tool("Pickaxe", ItemDrop.ItemData.ItemType.TwoHandedWeapon, new Attack { m_attackStamina = 10f });
            pickaxe.m_skillType = Skills.SkillType.Pickaxes;
            pickaxe.m_damages = new HitData.DamageTypes { m_damage = 10f, m_pickaxe = 30f };
            // The bow and the arrow share the ammo type "$ammo_arrows", so the arrow counts as the
            // bow's ammunition.
            Tool("Bow", ItemDrop.ItemData.ItemType.Bow, new Attack { m_attackStamina = 5f, m_attackType = Attack.AttackType.Projectile }).m_ammoType = "$ammo_arrows";
            Tool("Staff", ItemDrop.ItemData.ItemType.TwoHandedWeapon, new Attack { m_attackEitr = 10f, m_attackType = Attack.AttackType.Projectile });
            ItemDrop.ItemData.SharedData arrow = scene.GetPrefab("Arrow").GetComponent<ItemDrop>().m_itemData.m_shared;
            arrow.m_itemType = ItemDrop.ItemData.ItemType.Ammo;
            arrow.m_ammoType = "$ammo_arrows";
            // Both creatures get a MonsterAI. Only the boar is tameable, and only the greydwarf
            // has visible equipment.
            foreach (string name in new[] { "Boar", "Greydwarf" })
            {
                GameObject creature = Prefab(holder, name);
                creature.AddComponent<Humanoid>().m_name = "$enemy_" + name.ToLowerInvariant();
                Localization.instance.m_words["$enemy_" + name.ToLowerInvariant()] = name;
                if (name == "Boar") { creature.AddComponent<MonsterAI>(); creature.AddComponent<Tameable>(); }
                else { creature.AddComponent<MonsterAI>(); creature.AddComponent<VisEquipment>(); }
                scene.m_prefabs.Add(creature);
            }
            // An ore vein of three parts beside a single rock; a broken part leaves a stone.
            GameObject vein = Prefab(holder, "CopperVein");
            // Two child parts at one unit along x and one unit up, each with its own collider;
            // Prefab has already given the root a collider.
            foreach (Vector3 offset in new[] { new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f) })
            {
                GameObject part = new GameObject("part");
                part.transform.SetParent(vein.transform);
                part.transform.localPosition = offset;
                part.AddComponent<Collider>();
            }
            // Both rocks have 40 health, are immune to chop damage, and drop stone through the
            // same drop list.
            MineRock5 deposit = vein.AddComponent<MineRock5>();
            deposit.m_health = 40f;
            deposit.m_damageModifiers.m_chop = HitData.DamageModifier.Immune;
            deposit.m_dropItems.m_drops.Add(new DropTable.DropData { m_item = scene.GetPrefab("Stone") });
            GameObject tin = Prefab(holder, "TinRock");
            MineRock rock = tin.AddComponent<MineRock>();
            rock.m_health = 40f;
            rock.m_damageModifiers.m_chop = HitData.DamageModifier.Immune;
            rock.m_dropItems = deposit.m_dropItems;
            scene.m_prefabs.Add(vein);
            scene.m_prefabs.Add(tin);
            // The vein and the tin rock stand 3 units apart on the line z = 21.5.
            UnityEngine.Object.Instantiate(vein, new Vector3(-20f, 0f, 21.5f), Quaternion.identity);
            UnityEngine.Object.Instantiate(tin, new Vector3(-17f, 0f, 21.5f), Quaternion.identity);
            // A greydwarf by them, near enough there to count as hostile, and far enough from the start not to.
            UnityEngine.Object.Instantiate(scene.GetPrefab("Greydwarf"), new Vector3(-25f, 0f, 25f), Quaternion.identity);
            // The wall costs 2 Wood. Its mesh bounds are centred one unit up with size 2 by 2 by
            // 0.5, so the wall spans heights 0 to 2.
            GameObject wall = Prefab(holder, "wood_wall");
            wall.GetComponent<ZNetView>().m_syncInitialScale = true;
            wall.AddComponent<Piece>().m_resources = new[] { new Piece.Requirement { m_resItem = scene.GetPrefab("Wood").GetComponent<ItemDrop>(), m_amount = 2 } };
            wall.AddComponent<WearNTear>();
            wall.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 0.5f)) };
            scene.m_prefabs.Add(wall);
            // Bob's ward with his chest inside (a stack in it given through a cheat), and a bed outside the ward.
            GameObject ward = Prefab(holder, "guard_stone");
            ward.AddComponent<Piece>();
            ward.AddComponent<PrivateArea>();
            GameObject chest = Prefab(holder, "piece_chest_wood");
            chest.AddComponent<Piece>();
            chest.AddComponent<Container>();
            GameObject bed = Prefab(holder, "bed");
            bed.AddComponent<Piece>();
            bed.AddComponent<Bed>();
            scene.m_prefabs.AddRange(new[] { ward, chest, bed });
            // Creator 2 is the uid given to the remote peer further down, so the ward and the
            // chest belong to that peer and not to the local player.
            UnityEngine.Object.Instantiate(ward, new Vector3(20f, 0f, -20f), Quaternion.identity).GetComponent<Piece>().SetCreator(2L);
            Container box = UnityEngine.Object.Instantiate(chest, new Vector3(20f, 0f, -17f), Quaternion.identity).GetComponent<Container>();
            box.GetComponent<Piece>().SetCreator(2L);
            // The chest's stack is 20 Coins with the cheated flag set and its drop prefab pointing
            // at the Coins prefab. Save runs after AddItem so the chest's contents are stored.
            ItemDrop.ItemData coins = db.GetItemPrefab("Coins").GetComponent<ItemDrop>().m_itemData.Clone();
            coins.m_dropPrefab = db.GetItemPrefab("Coins");
            coins.m_stack = 20;
            coins.m_cheated = true;
            box.GetInventory().AddItem(coins);
            box.Save();
            // The bed stands 12 units from the ward, at x 8 against the ward's x 20.
            UnityEngine.Object.Instantiate(bed, new Vector3(8f, 0f, -20f), Quaternion.identity);
            // A ruin placed in the loaded zone: its root marks the location's area, where nothing is built.
            GameObject placedRuin = new GameObject("Ruin");
            // The placed ruin's area is a radius of 6 around (-26, 0, 26). The greydwarf at (-25,
            // 0, 25) lies about 1.4 units from that centre, well inside.
            placedRuin.transform.position = new Vector3(-26f, 0f, 26f);
            placedRuin.AddComponent<Location>().m_exteriorRadius = 6f;
            GameObject stand = Prefab(holder, "itemstand");
            stand.AddComponent<ItemStand>();
            // The item stand's mesh bounds run from height 0 to 1.
            stand.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one) };
            scene.m_prefabs.Add(stand);
            GameObject bush = Prefab(holder, "RaspberryBush");
            // The bush starts out already picked.
            bush.AddComponent<Pickable>().m_picked = true;
            scene.m_prefabs.Add(bush);

            // A heightmap of width 64 needs 65 by 65 base heights, one for each corner of the 64
            // by 64 cells. The zone is registered under the zone key that contains the origin.
            GameObject zone = new GameObject("Zone");
            Heightmap map = zone.AddComponent<Heightmap>();
            map.m_width = 64;
            map.m_buildData = new Heightmap.BuildData { m_baseHeights = new float[65 * 65] };
            ZoneSystem.instance.m_zones[ZoneSystem.GetZone(Vector3.zero)] = new ZoneSystem.ZoneData { m_root = zone };
            ZoneSystem.instance.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_name = "stones", m_prefab = scene.GetPrefab("Stone") });
            // The "Ruin" location template lives under the inactive holder and holds one wall 3
            // units along z. It is a separate object from the placed ruin above.
            GameObject ruin = new GameObject("Ruin");
            ruin.transform.SetParent(holder.transform);
            UnityEngine.Object.Instantiate(wall, ruin.transform).transform.localPosition = new Vector3(0f, 0f, 3f);
            ZoneSystem.instance.m_locations.Add(new ZoneSystem.ZoneLocation { m_prefabName = "Ruin", m_prefab = new AssetReference<GameObject>(ruin) });
            // The "Hall" room holds one wall at its own origin and is registered with the dungeon
            // database as its room.
            GameObject hall = new GameObject("Hall");
            hall.transform.SetParent(holder.transform);
            UnityEngine.Object.Instantiate(wall, hall.transform);
            game.AddComponent<DungeonDB>().m_rooms.Add(new DungeonDB.RoomData { m_prefab = new AssetReference<Room>(hall.AddComponent<Room>()) });
            GameObject dungeon = Prefab(holder, "Dungeon");
            dungeon.AddComponent<DungeonGenerator>();
            scene.m_prefabs.Add(dungeon);
            // The dungeon copy stands at z 1000, and its network object is given a four-byte room
            // data array.
            UnityEngine.Object.Instantiate(dungeon, new Vector3(0f, 0f, 1000f), Quaternion.identity).GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_roomData, new byte[4]);

            // A boat on the water (height 30) out at sea; its helm, a unit above, is what the use key takes.
            GameObject boat = new GameObject("Boat");
            // The boat floats at height 30 far out along z. The helm is parented without keeping
            // its world position and then moved one unit up, so it ends up at (0, 31, 3003).
            boat.transform.position = new Vector3(0f, 30f, 3003f);
            boat.AddComponent<ZNetView>();
            GameObject helm = new GameObject("Helm");
            helm.transform.SetParent(boat.transform, false);
            helm.transform.localPosition = Vector3.up;
            helm.AddComponent<Collider>();
            helm.AddComponent<ShipControlls>();
            boat.AddComponent<Ship>();

            GameObject player = new GameObject("Player");
            player.AddComponent<ZNetView>();
            // The local player is set before the camera and the peers are added. Its current and
            // maximum eitr both start at 40.
            Player.m_localPlayer = player.AddComponent<Player>();
            Player.m_localPlayer.m_name = "Ann";
            Player.m_localPlayer.m_maxEitr = Player.m_localPlayer.m_eitr = 40f;
            GameObject camera = new GameObject("Camera");
            camera.transform.SetParent(player.transform);
            camera.AddComponent<GameCamera>();

            // The remote peer has uid 2 and stands at (40, 30, -40). Its character object is
            // created at that position, owned by that uid, and its id is stored as the peer's
            // character id. CheatWorld's request handler hands this reference position to the
            // apply call.
            ZNetPeer bob = new ZNetPeer { m_uid = 2L, m_socket = new ZSocket("76561190000000002"), m_playerName = "Bob", m_refPos = new Vector3(40f, 30f, -40f) };
            ZDO bobZdo = ZDOMan.instance.CreateNewZDO(bob.m_refPos, 0);
            bobZdo.SetOwner(bob.m_uid);
            bob.m_characterID = bobZdo.m_uid;
            ZNet.instance.m_peers.Add(bob);
            ZNet.World = new World { m_name = "Example", m_seedName = "ExampleSeed" };
            // The status effect is found by the stable hash of "Rested" and lasts 300 seconds.
            db.m_StatusEffects.Add(new StatusEffect { m_nameHash = "Rested".GetStableHashCode(), m_ttl = 300f });
            // Clear is both the current environment and the first one listed; Rain is the only
            // other.
            EnvMan.instance.m_environments.Add(EnvMan.instance.m_currentEnv = new EnvSetup { m_name = "Clear" });
            EnvMan.instance.m_environments.Add(new EnvSetup { m_name = "Rain" });
            // The only random event is army_boars.
            game.AddComponent<RandEventSystem>().m_events.Add(new RandomEvent { m_name = "army_boars" });
            // The start location is recorded as already placed in the origin zone, under the same
            // name as Game's start location.
            Game.instance.m_StartLocation = "StartTemple";
            ZoneSystem.instance.m_locationInstances[ZoneSystem.GetZone(Vector3.zero)] = new ZoneSystem.LocationInstance
            {
                m_location = new ZoneSystem.ZoneLocation { m_prefabName = "StartTemple", m_prefab = new AssetReference<GameObject>(Prefab(holder, "StartTemple")) },
                m_placed = true,
            };
        }

        /// <summary>Placement mode with the named piece, or out of it with no name.</summary>
        private static void Build(string piece)
        {
            // An empty name clears the build piece. An unknown name yields null through the
            // null-conditional and prints a message, and the player is left with no piece.
            Player.m_localPlayer.m_buildPiece = piece.Length == 0 ? null : ZNetScene.instance.GetPrefab(piece)?.GetComponent<Piece>();
            if (piece.Length > 0 && Player.m_localPlayer.m_buildPiece == null) Console.WriteLine("no piece: " + piece);
        }

        /// <summary>A panel of the inventory window, placed from the screen centre.</summary>
        private static RectTransform Panel(GameObject window, string name, Vector2 at, Vector2 size)
        {
            // The panel is attached without keeping its world position, so anchoredPosition and
            // sizeDelta take effect relative to the window.
            RectTransform panel = new GameObject(name).AddComponent<RectTransform>();
            panel.SetParent(window.transform, false);
            panel.anchoredPosition = at;
            panel.sizeDelta = size;
            return panel;
        }

        /// <summary>
        /// Every prefab gets a network view and a collider and sits under the holder; callers add
        /// the parts that give it its role.
        /// </summary>
        private static GameObject Prefab(GameObject holder, string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform);
            prefab.AddComponent<ZNetView>();
            prefab.AddComponent<Collider>();
            return prefab;
        }

        /// <summary>Active objects in screen order: each root's hierarchy depth first.</summary>
        private static IEnumerable<(Transform Node, int Depth)> Shown()
        {
            // Only objects without a parent start a walk, so each object is reached once, through
            // its root.
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (root.parent == null)
                    foreach (var node in Walk(root, 0)) yield return node;
        }

        private static IEnumerable<(Transform, int)> Walk(Transform node, int depth)
        {
            // An inactive node ends the walk at that point, so its whole subtree is left out;
            // depth starts at 0 for a root.
            if (!node.gameObject.activeInHierarchy) yield break;
            yield return (node, depth);
            foreach (Transform child in node)
                foreach (var below in Walk(child, depth + 1)) yield return below;
        }

        /// <summary>The control's own texts, those of controls inside it left out: its label first.</summary>
        private static IEnumerable<string> Texts(Component control)
            => control.GetComponentsInChildren<TMP_Text>().Where(text => text.GetComponentInParent<Selectable>() == control).Select(text => text.text);

        /// <summary>
        /// A control with no text of its own gets an empty label, which only matches a click on an
        /// empty label.
        /// </summary>
        private static string Label(Component control) => Texts(control).FirstOrDefault() ?? "";

        /// <summary>The text field last clicked as &lt;TEXT&gt;: its text, or its hint while empty.</summary>
        private static TMP_InputField _focused;

        private static void Click(string label)
        {
            if (label.StartsWith("<") && label.EndsWith(">"))
            {
                // "<Name>" becomes "Name". Fields are compared by their text, or by their
                // placeholder while empty, and the first interactable match in screen order is
                // focused.
                string shown = label.Substring(1, label.Length - 2);
                foreach (var (node, _) in Shown())
                    if (node.GetComponent<TMP_InputField>() is TMP_InputField field && field.interactable
                        && (field.text.Length > 0 ? field.text : (field.placeholder as TMP_Text)?.text ?? "") == shown)
                    { _focused = field; return; }
                Console.WriteLine("no text field: " + shown);
                return;
            }
            // "click TEXT #N" clicks the Nth control labelled TEXT.
            int mark = label.LastIndexOf(" #"), nth = 1;
            // "Save #2" finds " #", parses 2 and leaves the label "Save". When the suffix is no
            // number, TryParse leaves nth at 0, so the else resets it to 1 and the whole text
            // stays the label. "#0" never reaches zero and prints "no button".
            if (mark > 0 && int.TryParse(label.Substring(mark + 2), out nth)) label = label.Substring(0, mark);
            else nth = 1;
            foreach (var (node, _) in Shown())
            {
                Selectable control = node.GetComponent<Selectable>();
                // Only interactable buttons and toggles count, and nth drops only on a label
                // match, so "#2" means the second matching control in screen order.
                if ((control is Button || control is Toggle) && control.interactable && Label(control) == label && --nth == 0)
                {
                    // A button runs its click handlers; a toggle is flipped through isOn.
                    if (control is Button button) button.onClick.Invoke();
                    else ((Toggle)control).isOn = !((Toggle)control).isOn;
                    return;
                }
            }
            Console.WriteLine("no button: " + label);
        }

        private static void Type(string text)
        {
            // The focused field is used only while it is still active and interactable; otherwise
            // the first interactable field in screen order takes the text.
            TMP_InputField field = _focused != null && _focused.gameObject.activeInHierarchy && _focused.interactable ? _focused : null;
            foreach (var (node, _) in Shown())
                if (field == null && node.GetComponent<TMP_InputField>() is TMP_InputField found && found.interactable) field = found;
            if (field == null) { Console.WriteLine("no text field"); return; }
            field.text = text;
            // The text is set first and then onEndEdit runs with it, as when the user finishes
            // editing.
            field.onEndEdit.Invoke(text);
        }

        private static void Print()
        {
            foreach (var (node, depth) in Shown())
            {
                // Each level of depth indents two spaces.
                string pad = new string(' ', depth * 2);
                Selectable control = node.GetComponent<Selectable>();
                // A button prints as its label in brackets, " (off)" when not interactable, then
                // its other non-empty texts. A toggle shows [x] or [ ], a field shows its text in
                // angle brackets, and a plain text prints only outside any control, so no label
                // appears twice.
                if (control is Button) Console.WriteLine(pad + "[" + Label(control) + "]" + (control.interactable ? "" : " (off)")
                    + string.Concat(Texts(control).Skip(1).Where(sub => sub.Length > 0).Select(sub => " " + sub)));
                else if (control is Toggle toggle) Console.WriteLine(pad + (toggle.isOn ? "[x] " : "[ ] ") + Label(control) + (control.interactable ? "" : " (off)"));
                else if (control is TMP_InputField field) Console.WriteLine(pad + "<" + field.text + ">" + (control.interactable ? "" : " (off)"));
                else if (node.GetComponent<TMP_Text>() is TMP_Text text && node.GetComponentInParent<Selectable>() == null && text.text.Length > 0)
                    Console.WriteLine(pad + text.text);
            }
        }
    }
}
