/*
 * Parses and matches the "type,key,value" words that the data command takes, and stores named
 * snapshots of object data in a text file of "name value" lines. The data command selects objects,
 * optionally narrows them with filters or saved entries, and then prints, saves, loads, merges,
 * sets or strips stored values. Each edited object is removed and replaced from an edited copy of
 * its snapshot, and the before and after are recorded as one undoable change. The map commands
 * reveal or re-fog the minimap in a circle or whole, and remove saved pins by type and area. Find
 * runs on the server and sends back lines marked with "@pin|"; FindReceived turns those lines into
 * map pins on the player's side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    /// <summary>
    /// Splitting and matching of "type,key,value" words, and the text of the named data entries: "name value", one per line.
    /// Each kind of value has its own word: float, int, bool, long, string, vec3, hash (an integer).
    /// </summary>
    public static class ObjectDataRules
    {
        /// <summary>
        /// The accepted type words; TrySplit lower-cases the first word before looking it up here,
        /// so "Float" and "FLOAT" are accepted too.
        /// </summary>
        public static readonly string[] Types = { "float", "int", "long", "string", "bool", "vec3", "hash" };

        public static bool TrySplit(string text, out string type, out string key, out string value)
        {
            type = key = value = null;
            // Splitting into at most three parts keeps any further commas inside the value, so
            // "vec3,key,1,2,3" gives the value "1,2,3". The key must be non-empty; the value may
            // be empty.
            string[] part = (text ?? "").Split(new[] { ',' }, 3);
            if (part.Length != 3 || part[1].Length == 0 || Array.IndexOf(Types, part[0].ToLowerInvariant()) < 0)
                return false;
            type = part[0].ToLowerInvariant();
            key = part[1];
            value = part[2];
            return true;
        }

        /// <summary>Names separated by commas.</summary>
        public static bool Listed(string keys, string name)
        {
            // Each name is trimmed before the case-insensitive compare, so "health, Stamina" lists
            // both "health" and "stamina". Empty pieces, such as the one between two adjacent
            // commas, are skipped.
            foreach (string key in (keys ?? "").Split(','))
                if (key.Length > 0 && string.Equals(key.Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// The match: a wanted value with "*" matches anything there, anything else must be the same. The other
        /// values are whatever the object holds under that key. What they are is decided by the word the filter gave.
        /// </summary>
        public static bool Same(string type, string wanted, float foundFloat, long foundWhole, string foundText, float[] foundVector)
        {
            // The caller reads every kind of value under the key and passes them all in; the type
            // word alone decides which one is compared, and anything that is not one of the named
            // cases is treated as vec3.
            switch (type)
            {
                case "float":
                    float number;
                    // Floats match within 0.001, so a wanted value of 1.5 matches a stored 1.5004.
                    return AdminArgs.TryNumber(wanted, out number) && Math.Abs(number - foundFloat) < 0.001f;
                case "int":
                case "long":
                    long whole;
                    return long.TryParse(wanted, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole) && whole == foundWhole;
                case "bool":
                    bool flag;
                    // A bool is compared against the whole value read as an int: true must equal
                    // 1, and false must equal 0. An empty wanted value never matches.
                    return wanted.Length > 0 && AdminRules.TrySwitch(wanted, false, out flag) && (flag ? 1 : 0) == foundWhole;
                case "hash":
                    // The wanted text is hashed first, so "hash,key,Wood" matches an int that
                    // equals "Wood".GetStableHashCode().
                    return wanted.GetStableHashCode() == foundWhole;
                case "string":
                    // An empty wanted string matches only an absent or empty value; "*" matches
                    // only a non-empty value; anything else goes through AdminRules.Matches.
                    if (wanted.Length == 0) return string.IsNullOrEmpty(foundText);
                    if (wanted == "*") return !string.IsNullOrEmpty(foundText);
                    return AdminRules.Matches(wanted, foundText ?? "");
                default:
                    // Vectors are written horizontal first and height last. The caller passes the
                    // found vector as {x, z, y}, so "1,2,3" matches a stored x=1, y=3, z=2. Each
                    // axis is allowed a tolerance of 0.001.
                    float[] there = new float[3];
                    return AdminArgs.TryNumbers(wanted, there)
                        && Math.Abs(there[0] - foundVector[0]) < 0.001f
                        && Math.Abs(there[1] - foundVector[1]) < 0.001f
                        && Math.Abs(there[2] - foundVector[2]) < 0.001f;
            }
        }

        /// <summary>Letters, numbers, _ and -, at most 64 of them.</summary>
        public static bool EntryName(string name)
        {
            // Only ASCII letters, digits, '_' and '-' are allowed, so an entry name can never hold
            // the space that separates it from its value in the file.
            if (string.IsNullOrEmpty(name) || name.Length > 64) return false;
            foreach (char c in name)
                if (!(c >= 'a' && c <= 'z') && !(c >= 'A' && c <= 'Z') && !(c >= '0' && c <= '9') && c != '_' && c != '-')
                    return false;
            return true;
        }

        /// <summary>The lines of the text that are valid entries, under their names.</summary>
        public static Dictionary<string, string> ReadEntries(string text)
        {
            // Names are looked up without regard to case; if a name appears twice, the later line
            // wins.
            Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in (text ?? "").Split('\n'))
            {
                // Trimming removes a trailing '\r', so files with Windows line endings read the
                // same. Lines with no space, with a leading space before trimming, or with an
                // invalid name are skipped without notice.
                string line = raw.Trim();
                int space = line.IndexOf(' ');
                if (space > 0 && EntryName(line.Substring(0, space)))
                    entries[line.Substring(0, space)] = line.Substring(space + 1).Trim();
            }
            return entries;
        }

        /// <summary>The text again, one entry per line, in name order so that saving twice writes the same text.</summary>
        public static string WriteEntries(Dictionary<string, string> entries)
        {
            // The case-insensitive sort matches the dictionary's comparer. As long as no value
            // contains a newline, ReadEntries reads the text back to the same entries.
            List<string> names = new List<string>(entries.Keys);
            names.Sort(StringComparer.OrdinalIgnoreCase);
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (string name in names)
                text.Append(name).Append(' ').Append(entries[name]).Append('\n');
            return text.ToString();
        }
    }

    /// <summary>
    /// Reads, filters and edits the stored values of objects, and keeps named data entries in a file.
    /// </summary>
    internal static class AdminData
    {
        /// <summary>
        /// A cache from key hash to field name, built on first use by KeyName and afterwards also
        /// searched by Hash.
        /// </summary>
        private static Dictionary<int, string> _names;

        /// <summary>The name ZDOVars gives the key, without its s_. Unknown keys are the number itself.</summary>
        private static string KeyName(int hash)
        {
            if (_names == null)
            {
                // Every public static int field of ZDOVars whose name starts with "s_" is taken as
                // a key. Its value is the hash, and its name without the prefix is the text shown;
                // if two fields share a value, the later one wins.
                _names = new Dictionary<int, string>();
                foreach (System.Reflection.FieldInfo field in typeof(ZDOVars).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                    if (field.FieldType == typeof(int) && field.Name.StartsWith("s_", StringComparison.Ordinal))
                        _names[(int)field.GetValue(null)] = field.Name.Substring(2);
            }
            string name;
            return _names.TryGetValue(hash, out name) ? name : hash.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A key: a number as it is, otherwise a known name, otherwise the stable hash of the text.</summary>
        private static int Hash(string key)
        {
            // A number is used directly as the hash, which makes it possible to name keys that
            // KeyName can only show as digits.
            int number;
            if (int.TryParse(key, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number)) return number;
            // Called only so that _names is filled before the loop below reads it.
            KeyName(0);
            foreach (KeyValuePair<int, string> known in _names)
                if (string.Equals(known.Value, key, StringComparison.OrdinalIgnoreCase))
                    return known.Key;
            // Text that is not a known name is hashed the way the game hashes key names, so new or
            // unlisted keys can still be set and filtered.
            return key.GetStableHashCode();
        }

        private static void Print<T>(List<string> lines, string type, List<KeyValuePair<int, T>> values, Func<T, string> text)
        {
            foreach (KeyValuePair<int, T> pair in values)
                lines.Add("  " + type + " " + KeyName(pair.Key) + " = " + text(pair.Value));
        }

        private static void Keep<T>(List<KeyValuePair<int, T>> values, Predicate<string> keep)
        {
            // The predicate sees each key as KeyName gives it, so keys without a ZDOVars name must
            // be given in "remove" or "keep" as their decimal number.
            values.RemoveAll(pair => !keep(KeyName(pair.Key)));
        }

        /// <summary>The file that holds the named entries, in the server's own folder.</summary>
        private static string EntriesPath { get { return Path.Combine(BulkTables.Folder("cheats"), "object-data.txt"); } }

        private static Dictionary<string, string> Entries()
        {
            // A missing file, or one that cannot be read, counts as having no entries, so every
            // name is then unknown.
            try { return ObjectDataRules.ReadEntries(File.Exists(EntriesPath) ? File.ReadAllText(EntriesPath) : ""); }
            catch (IOException) { return ObjectDataRules.ReadEntries(""); }
            catch (UnauthorizedAccessException) { return ObjectDataRules.ReadEntries(""); }
        }

        private static ObjectSnap Entry(string name)
        {
            string text;
            // An invalid name returns null without reading the file; the callers report a null
            // result as "No such data entry".
            return ObjectDataRules.EntryName(name) && Entries().TryGetValue(name, out text) ? ObjectSnap.Unpack(text) : null;
        }

        /// <summary>Whether the object has every part of the wanted entry, with the same value.</summary>
        private static bool Has<T>(List<KeyValuePair<int, T>> have, List<KeyValuePair<int, T>> wanted, Func<T, T, bool> same)
        {
            // Every wanted pair needs a stored pair with the same key and a value that counts as
            // the same; extra stored keys are ignored, and an empty wanted list always holds.
            foreach (KeyValuePair<int, T> pair in wanted)
                if (!have.Exists(other => other.Key == pair.Key && same(other.Value, pair.Value)))
                    return false;
            return true;
        }

        private static bool Holds(ObjectSnap have, ObjectSnap wanted)
        {
            // The tolerances are: floats within 0.001, vectors within 0.01 of distance (the
            // squared length is below 0.0001), rotations within 0.1 degrees, and bytes byte for
            // byte. Ints, longs and strings must be exactly equal.
            return Has(have.Floats, wanted.Floats, (a, b) => Mathf.Abs(a - b) < 0.001f)
                && Has(have.Ints, wanted.Ints, (a, b) => a == b)
                && Has(have.Longs, wanted.Longs, (a, b) => a == b)
                && Has(have.Strings, wanted.Strings, (a, b) => a == b)
                && Has(have.Vectors, wanted.Vectors, (a, b) => (a - b).sqrMagnitude < 0.0001f)
                && Has(have.Quaternions, wanted.Quaternions, (a, b) => Quaternion.Angle(a, b) < 0.1f)
                && Has(have.Bytes, wanted.Bytes, (a, b) => ((IEnumerable<byte>)a).SequenceEqual((IEnumerable<byte>)b));
        }

        internal static readonly string[] BareKeys = { "print", "clear" };

        /// <summary>
        /// Objects chosen by the words described on the usage. "filter" takes type,key,value; a problem with the
        /// words is put in the second parameter.
        /// </summary>
        internal static Predicate<ZDO> Narrow(AdminArgs args, out string problem)
        {
            // All the words are checked before any object is looked at, so a wrong entry name or a
            // bad filter is reported once instead of failing each object.
            problem = null;
            IReadOnlyList<string> filters = args.All("filter");
            ObjectSnap match = args.Has("match") ? Entry(args.Get("match")) : null;
            ObjectSnap unmatch = args.Has("unmatch") ? Entry(args.Get("unmatch")) : null;
            if ((args.Has("match") && match == null) || (args.Has("unmatch") && unmatch == null))
            {
                // When both names are missing, the match name is the one reported.
                problem = Lang.T("cheats.admin_no_entry", "No such data entry: {0}", args.Has("match") && match == null ? args.Get("match") : args.Get("unmatch"));
                return null;
            }
            foreach (string filter in filters)
            {
                string type;
                string key;
                string value;
                if (!ObjectDataRules.TrySplit(filter, out type, out key, out value)) { problem = AdminPlayers.Usage("data"); return null; }
            }
            // A null result with no problem means that nothing narrows the selection, so callers
            // must check the problem to tell the two null results apart.
            if (filters.Count == 0 && match == null && unmatch == null) return null;
            return zdo =>
            {
                foreach (string filter in filters)
                {
                    string type;
                    string key;
                    string wanted;
                    // This cannot fail here, because every filter was checked above; it is split
                    // again for each object.
                    ObjectDataRules.TrySplit(filter, out type, out key, out wanted);
                    int hash = Hash(key);
                    Vector3 vector = zdo.GetVec3(hash, Vector3.zero);
                    // Ints, bools and hashes are read as ints and widened, and only the long type
                    // reads a long, so "int" and "long" filters look in different stores.
                    long whole = type == "long" ? zdo.GetLong(hash, 0) : zdo.GetInt(hash, 0);
                    // All filters must match for the object to be kept. The vector is passed with
                    // height last, as Same expects.
                    if (!ObjectDataRules.Same(type, wanted, zdo.GetFloat(hash, 0f), whole, zdo.GetString(hash, ""), new[] { vector.x, vector.z, vector.y })) return false;
                }
                if (match == null && unmatch == null) return true;
                // The snapshot is taken only when a match or unmatch entry needs it, which avoids
                // copying every object that the filters alone decide.
                ObjectSnap snap = ObjectSnap.Of(zdo);
                return (match == null || Holds(snap, match)) && (unmatch == null || !Holds(snap, unmatch));
            };
        }

        private static void Describe(List<string> lines, ObjectSnap snap)
        {
            Print(lines, "float", snap.Floats, v => v.ToString("0.###", CultureInfo.InvariantCulture));
            Print(lines, "int", snap.Ints, v => v.ToString(CultureInfo.InvariantCulture));
            Print(lines, "long", snap.Longs, v => v.ToString(CultureInfo.InvariantCulture));
            // Strings longer than 80 characters are cut with "...", rotations are shown as Euler
            // angles, and byte arrays are shown only by their length.
            Print(lines, "string", snap.Strings, v => v.Length > 80 ? v.Substring(0, 80) + "..." : v);
            Print(lines, "vec3", snap.Vectors, v => AdminRules.Point(v.x, v.y, v.z));
            Print(lines, "quat", snap.Quaternions, v => v.eulerAngles.ToString("0.#"));
            Print(lines, "bytes", snap.Bytes, v => v.Length.ToString(CultureInfo.InvariantCulture));
        }

        private static string Save(string name, ObjectSnap snap)
        {
            // The name is checked before the file is read, so a bad name leaves the file
            // untouched.
            if (!ObjectDataRules.EntryName(name)) return Lang.T("cheats.admin_bad_entry_name", "That entry name cannot be used.");
            Dictionary<string, string> entries = Entries();
            // Saving under an existing name replaces that entry; the other entries are read and
            // written back unchanged, in sorted order.
            entries[name] = snap.Pack();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(EntriesPath));
                // The file is written as UTF-8 without a byte order mark, after its folder has
                // been created if needed.
                File.WriteAllText(EntriesPath, ObjectDataRules.WriteEntries(entries), new System.Text.UTF8Encoding(false));
            }
            catch (IOException) { return Lang.T("cheats.admin_entry_not_saved", "The data entry could not be saved."); }
            catch (UnauthorizedAccessException) { return Lang.T("cheats.admin_entry_not_saved", "The data entry could not be saved."); }
            return Lang.T("cheats.admin_entry_saved", "Saved data entry {0}.", name);
        }

        /// <summary>Whatever it holds of the new part, out first.</summary>
        private static void Over<T>(List<KeyValuePair<int, T>> into, List<KeyValuePair<int, T>> from)
        {
            foreach (KeyValuePair<int, T> pair in from)
            {
                // Any old pair with the same key is removed first, so each key appears once and
                // the new value replaces the old one.
                into.RemoveAll(other => other.Key == pair.Key);
                into.Add(pair);
            }
        }

        private static void Merge(ObjectSnap into, ObjectSnap from)
        {
            Over(into.Floats, from.Floats);
            Over(into.Ints, from.Ints);
            Over(into.Longs, from.Longs);
            Over(into.Strings, from.Strings);
            Over(into.Vectors, from.Vectors);
            Over(into.Quaternions, from.Quaternions);
            Over(into.Bytes, from.Bytes);
        }

        /// <summary>
        /// Data [area]
        ///   [filter type,key,value] [match entry] [unmatch entry]
        ///   [print] [dump entry] [save entry] [load entry] [merge entry]
        ///   [set type,key,value] [remove keys] [keep keys] [clear]
        /// Objects change only where there are words that change: nothing is touched otherwise.
        /// </summary>
        internal static string Data(AdminCall call)
        {
            // Objects are selected first, so a selection problem is reported even for dump, which
            // only reads the file.
            AdminArgs args = call.Args;
            string problem;
            List<ZNetView> objects = AdminObjects.Select(call, out problem);
            if (problem != null) return problem;
            List<string> lines = new List<string>();
            WorldChange change = new WorldChange();

            if (args.Has("dump"))
            {
                // Dump only describes a saved entry and returns straight away; it ignores every
                // other word and touches no object.
                ObjectSnap snap = Entry(args.Get("dump"));
                if (snap == null) return Lang.T("cheats.admin_no_entry", "No such data entry: {0}", args.Get("dump"));
                lines.Add(args.Get("dump") + ":");
                Describe(lines, snap);
                return string.Join("\n", lines);
            }
            IReadOnlyList<string> sets = args.All("set");
            ObjectSnap load = args.Has("load") ? Entry(args.Get("load")) : null;
            ObjectSnap merge = args.Has("merge") ? Entry(args.Get("merge")) : null;
            if ((args.Has("load") && load == null) || (args.Has("merge") && merge == null))
                return Lang.T("cheats.admin_no_entry", "No such data entry: {0}", args.Has("load") && load == null ? args.Get("load") : args.Get("merge"));
            // Only these words edit objects. Print and save alone just read, and with none of
            // these words the usage text is returned.
            bool changes = sets.Count > 0 || args.Has("remove") || args.Has("keep") || args.Has("clear") || load != null || merge != null;
            if (!changes && !args.Has("print") && !args.Has("save")) return AdminPlayers.Usage("data");
            if (args.Has("save") && objects.Count > 0)
                lines.Add(Save(args.Get("save"), ObjectSnap.Of(objects[0].GetZDO())));
            foreach (ZNetView netView in objects)
            {
                ObjectSnap before = ObjectSnap.Of(netView.GetZDO());
                // Edits are made on a copy, so the untouched snapshot is still there to describe
                // with print and to record for undo.
                ObjectSnap after = before.Copy();
                if (args.Has("print"))
                {
                    lines.Add(Utils.GetPrefabName(netView.gameObject) + ":");
                    Describe(lines, before);
                }
                if (!changes) continue;
                // "clear" drops every key. Otherwise a key survives unless it is in the remove
                // list, and, when keep is given, only if it is also in the keep list. For example,
                // "keep health,owner" leaves just those two.
                Predicate<string> keptNames = name => !args.Has("clear")
                    && !ObjectDataRules.Listed(args.Get("remove"), name)
                    && (!args.Has("keep") || ObjectDataRules.Listed(args.Get("keep"), name));
                Keep(after.Floats, keptNames);
                Keep(after.Ints, keptNames);
                Keep(after.Longs, keptNames);
                Keep(after.Strings, keptNames);
                Keep(after.Vectors, keptNames);
                Keep(after.Quaternions, keptNames);
                Keep(after.Bytes, keptNames);
                if (load != null)
                {
                    // Load starts from a fresh snapshot that keeps only the prefab, position and
                    // rotation and adds the entry's values, so any result of clear, remove or keep
                    // above is replaced by the entry.
                    after = new ObjectSnap { Prefab = before.Prefab, Position = before.Position, Rotation = before.Rotation };
                    Merge(after, load);
                }
                // Merge runs after load, and sets run after merge, so a set always has the last
                // word for its key.
                if (merge != null) Merge(after, merge);
                foreach (string set in sets)
                {
                    string type;
                    string key;
                    string value;
                    // A bad set word returns usage while the first object is handled, before its
                    // Destroy, so the objects themselves are left unchanged.
                    if (!ObjectDataRules.TrySplit(set, out type, out key, out value)) return AdminPlayers.Usage("data");
                    int hash = Hash(key);
                    switch (type)
                    {
                        case "float":
                            float number;
                            if (!AdminArgs.TryNumber(value, out number)) return AdminPlayers.Usage("data");
                            after.Floats.RemoveAll(p => p.Key == hash);
                            after.Floats.Add(new KeyValuePair<int, float>(hash, number));
                            break;
                        case "int":
                        case "bool":
                        case "hash":
                            int whole;
                            // Int, bool and hash all end up in the int store: hash stores the
                            // stable hash of the text, and bool stores 1 or 0.
                            if (type == "hash") whole = value.GetStableHashCode();
                            else if (type == "bool")
                            {
                                bool flag;
                                // An empty value is rejected even if TrySwitch accepts it, so a
                                // bool set always names its value.
                                if (!AdminRules.TrySwitch(value, false, out flag) || value.Length == 0) return AdminPlayers.Usage("data");
                                whole = flag ? 1 : 0;
                            }
                            else if (!int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole)) return AdminPlayers.Usage("data");
                            after.DropInt(hash);
                            after.Ints.Add(new KeyValuePair<int, int>(hash, whole));
                            break;
                        case "long":
                            long big;
                            if (!long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out big)) return AdminPlayers.Usage("data");
                            after.DropLong(hash);
                            after.Longs.Add(new KeyValuePair<int, long>(hash, big));
                            break;
                        case "string":
                            after.DropString(hash);
                            after.Strings.Add(new KeyValuePair<int, string>(hash, value));
                            break;
                        default:
                            float[] where = new float[3];
                            if (!AdminArgs.TryNumbers(value, where)) return AdminPlayers.Usage("data");
                            // The second and third numbers are swapped, so "vec3,key,10,20,5"
                            // stores x=10, y=5, z=20, the same order that the filters use.
                            after.SetVector(hash, new Vector3(where[0], where[2], where[1]));
                            break;
                    }
                }
                // Objects that AdminUndo.Destroy does not remove are reported and left out of the
                // change.
                if (!AdminUndo.Destroy(netView.GetZDO().m_uid)) { lines.Add(AdminObjects.Kept(netView)); continue; }
                // The before snapshot is recorded alongside the result of building the edited
                // snapshot, and the change is recorded once for all objects below.
                change.Edited(before, after.Create());
            }
            AdminUndo.Record(change);
            // The count line appears only when something was meant to change; Changed counts the
            // recorded steps, so objects that were kept are not included.
            if (changes) lines.Add(Lang.T("cheats.admin_objects", "Objects: {0}. Changed: {1}.", objects.Count, change.Steps.Count));
            return string.Join("\n", lines);
        }
    }

    /// <summary>Explore, hide, the pins, and searching for what the world has of a name.</summary>
    internal static class AdminMap
    {
        private static bool Area(AdminCall call, int from, out Vector3 center, out float radius)
        {
            // The place falls back to the caller's origin, and a radius of 0 means no place was
            // given.
            center = call.Origin;
            radius = 0f;
            List<string> words = call.Args.Words;
            // With no words from the start index on, the result is false with a radius of 0, and
            // the callers act on the whole map.
            if (words.Count <= from) return false;
            float x;
            float z;
            if (words.Count < from + 3 || !AdminArgs.TryNumber(words[from], out x) || !AdminArgs.TryNumber(words[from + 1], out z) || !AdminArgs.TryNumber(words[from + 2], out radius) || radius <= 0f)
            {
                // Words that are present but incomplete, not numbers, or give a radius of zero or
                // less leave a radius of -1, which the callers answer with usage.
                radius = -1f;
                return false;
            }
            // The height is set to 0, because only x and z matter for the map.
            center = new Vector3(x, 0f, z);
            return true;
        }

        /// <summary>Explore [x z radius]. Without the place, the whole map.</summary>
        internal static string Explore(AdminCall call)
        {
            Minimap map = Minimap.instance;
            if (map == null) return "";
            Vector3 center;
            float radius;
            // A valid place reveals only that circle; malformed words give usage, and no words
            // reveal the whole map.
            if (Area(call, 0, out center, out radius)) map.Explore(center, radius);
            else if (radius < 0f) return AdminPlayers.Usage("exploremap");
            else map.ExploreAll();
            return Lang.T("cheats.admin_explored", "Map revealed.");
        }

        /// <summary>
        /// ResetMap [x z radius]. Without the place, the game's own reset hides the whole map.
        /// Within the place, the explored flags are cleared and the fog texture is painted white.
        /// </summary>
        internal static string Hide(AdminCall call)
        {
            Minimap map = Minimap.instance;
            if (map == null) return "";
            Vector3 center;
            float radius;
            if (!Area(call, 0, out center, out radius))
            {
                if (radius < 0f) return AdminPlayers.Usage("resetmap");
                map.Reset();
                return Lang.T("cheats.admin_hidden", "Map hidden.");
            }
            // The radius is turned into whole fog pixels, rounded up: a radius of 100 with a pixel
            // size of 64 gives 1.5625, so half is 2.
            int half = (int)Mathf.Ceil(radius / map.m_pixelSize);
            int x;
            int y;
            map.WorldToPixel(center, out x, out y);
            // The loop walks the bounding square, skips pixels outside the texture, and keeps only
            // those within half pixels of the centre, which gives a filled circle.
            for (int v = y - half; v <= y + half; v++)
                if (v >= 0 && v < map.m_textureSize)
                    for (int u = x - half; u <= x + half; u++)
                        if (u >= 0 && u < map.m_textureSize && new Vector2(u - x, v - y).magnitude <= half)
                        {
                            // The explored flags are stored row by row, so pixel (u, v) is at
                            // index v * m_textureSize + u. Both the own and the others' flags are
                            // cleared.
                            map.m_explored[v * map.m_textureSize + u] = false;
                            map.m_exploredOthers[v * map.m_textureSize + u] = false;
                            map.m_fogTexture.SetPixel(u, v, new Color32(255, 255, 255, 255));
                        }
            // SetPixel changes only the texture's copy in memory; a single Apply after the loop
            // sends all the painted pixels at once.
            map.m_fogTexture.Apply();
            return Lang.T("cheats.admin_hidden", "Map hidden.");
        }

        /// <summary>ResetPins [type|*] [x z radius]. Only the pins on the map are removed, not the objects themselves.</summary>
        internal static string ResetPins(AdminCall call)
        {
            Minimap map = Minimap.instance;
            if (map == null) return "";
            // The pin type is word 0 and defaults to "*"; the optional place starts at word 1, for
            // example "ResetPins * 0 0 500".
            string wanted = call.Args.Word(0, "*");
            bool withinArea;
            Vector3 center;
            float radius;
            if (!(withinArea = Area(call, 1, out center, out radius)) && radius < 0f) return AdminPlayers.Usage("resetpins");
            int removed = 0;
            // The loop runs over a copy of the pin list, because RemovePin changes m_pins. Pins
            // whose m_save is false are never removed here.
            foreach (Minimap.PinData pin in map.m_pins.ToArray())
                if (pin.m_save && AdminRules.MatchesAny(wanted, pin.m_type.ToString()) && (!withinArea || Utils.DistanceXZ(pin.m_pos, center) <= radius))
                {
                    map.RemovePin(pin);
                    removed++;
                }
            return Lang.T("cheats.admin_pins", "Pins removed: {0}.", removed);
        }

        /// <summary>
        /// Starts each result line that FindReceived turns into a pin; any reply line without it is
        /// shown to the player as it is.
        /// </summary>
        private const string PinMark = "@pin|";

        /// <summary>
        /// Find [name] [count] [x z]. The nearest objects and locations whose prefab names match, each as a line
        /// that the receiving side turns into a map pin.
        /// </summary>
        internal static string Find(AdminCall call)
        {
            ZNetScene scene = ZNetScene.instance;
            ZDOMan zdos = ZDOMan.instance;
            string query = call.Args.Word(0);
            if (query == null || scene == null || zdos == null) return AdminPlayers.Usage("find");
            // NumberStyles.None rejects signs, so a count such as "-5" or a missing count gives
            // 10; a valid count is held between 1 and 100.
            int count = int.TryParse(call.Args.Word(1), NumberStyles.None, CultureInfo.InvariantCulture, out count) ? Mathf.Clamp(count, 1, AdminRules.MaxFind) : 10;
            Vector3 origin = call.Origin;
            float coordinate;
            float second;
            // The search centre is moved only when both words 2 and 3 are numbers; its height is
            // then 0, which does not matter because distances are measured in XZ.
            if (AdminArgs.TryNumber(call.Args.Word(2), out coordinate) && AdminArgs.TryNumber(call.Args.Word(3), out second)) origin = new Vector3(coordinate, 0f, second);

            List<string> prefabNames = new List<string>();
            foreach (GameObject prefab in scene.m_prefabs)
                if (prefab != null) prefabNames.Add(prefab.name);
            // Matching prefab names are keyed by their stable hash, which is what each ZDO's
            // GetPrefab is compared with, so each ZDO costs one lookup.
            Dictionary<int, string> byHash = new Dictionary<int, string>();
            foreach (int found in AdminRules.Find(prefabNames, query))
                byHash[prefabNames[found].GetStableHashCode()] = prefabNames[found];
            NearestList<KeyValuePair<string, Vector3>> near = new NearestList<KeyValuePair<string, Vector3>>(count);
            // When no prefab name matches, the scan over every object is skipped, and only
            // locations are searched.
            if (byHash.Count > 0) foreach (ZDO found in zdos.m_objectsByID.Values)
            {
                string name;
                if (found == null || !byHash.TryGetValue(found.GetPrefab(), out name)) continue;
                Vector3 position = found.GetPosition();
                near.Add(Utils.DistanceXZ(position, origin), new KeyValuePair<string, Vector3>(name, position));
            }
            ZoneSystem zones = ZoneSystem.instance;
            if (zones != null)
            {
                List<ZoneSystem.LocationInstance> locations = new List<ZoneSystem.LocationInstance>(zones.m_locationInstances.Values);
                // A location without a location definition gets an empty name, so the indices from
                // AdminRules.Find stay aligned with the locations list.
                List<string> locationNames = locations.ConvertAll(p => p.m_location == null ? "" : (p.m_location.m_prefabName ?? ""));
                foreach (int found in AdminRules.Find(locationNames, query)) near.Add(Utils.DistanceXZ(locations[found].m_position, origin), new KeyValuePair<string, Vector3>(locationNames[found], locations[found].m_position));
            }

            List<string> lines = new List<string>();
            for (int i = 0; i < near.Kept; i++)
            {
                Vector3 spot = near.Item(i).Value;
                // Each line has the form "@pin|x|y|z|distance|name": coordinates to one decimal
                // and distance to whole units. Because the name comes last, it may contain '|'.
                lines.Add(PinMark + spot.x.ToString("0.#", CultureInfo.InvariantCulture) + "|" + spot.y.ToString("0.#", CultureInfo.InvariantCulture) + "|" + spot.z.ToString("0.#", CultureInfo.InvariantCulture) + "|" + near.Distance(i).ToString("0", CultureInfo.InvariantCulture) + "|" + near.Item(i).Key);
            }
            lines.Add(Lang.T("cheats.admin_found", "Found: {0}.", near.Seen));
            return string.Join("\n", lines);
        }

        /// <summary>Prints what the server found, with a map pin on each, so the player can see where it is.</summary>
        internal static string FindReceived(string reply)
        {
            List<string> lines = new List<string>();
            foreach (string raw in (reply ?? "").Split('\n'))
            {
                // Lines without the mark, such as the Found count, are passed on unchanged.
                if (!raw.StartsWith(PinMark, StringComparison.Ordinal)) { lines.Add(raw); continue; }
                // The rest is split into at most five parts, so a '|' inside the name stays in
                // part 4.
                string[] part = raw.Substring(PinMark.Length).Split(new[] { '|' }, 5);
                float x;
                float y;
                float z;
                // Marked lines with too few parts or unreadable coordinates are dropped without
                // any message.
                if (part.Length == 5 && AdminArgs.TryNumber(part[0], out x) && AdminArgs.TryNumber(part[1], out y) && AdminArgs.TryNumber(part[2], out z))
                {
                    // The pin uses the found name as its label and is added with its save flag
                    // false; without a minimap, only the text line is shown.
                    if (Minimap.instance != null) Minimap.instance.AddPin(new Vector3(x, y, z), Minimap.PinType.Icon3, part[4], false, false, 0L, default(Splatform.PlatformUserID));
                    lines.Add(part[4] + ": " + AdminRules.Point(x, y, z) + ", " + Lang.T("cheats.admin_distance", "distance {0}", part[3]));
                }
            }
            return string.Join("\n", lines);
        }
    }
}
