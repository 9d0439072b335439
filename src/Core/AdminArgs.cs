/*
 * The words of one typed admin command line. After the command name, a word with "=" is a
 * key=value option (the key before the first "="), a word that is one of the command's bare keys
 * is an option with an empty value, and every other word is a positional word. Numbers are read
 * with the invariant culture; a list is comma separated, and a range is "low-high" or "low,high".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace CyriBex.Core
{
    /// <summary>One admin command as it runs: its arguments and where the caller stood.</summary>
    public sealed class AdminCall
    {
        public readonly AdminArgs Args;
        /// <summary>The caller's position, also on the server, where it came with the request.</summary>
        public readonly Vector3 Origin;

        public AdminCall(AdminArgs args, Vector3 origin)
        {
            Args = args;
            Origin = origin;
        }
    }

    public sealed class AdminArgs
    {
        /// <summary>The positional words, in the order typed.</summary>
        public readonly List<string> Words = new List<string>();
        /// <summary>Each option's values in the order typed; keys ignore case.</summary>
        private readonly Dictionary<string, List<string>> _options = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads the words after the command name; "a=1 info 5" with bare key info gives
        /// option a "1", option info "" and word "5".</summary>
        public AdminArgs(IEnumerable<string> words, ICollection<string> bareKeys)
        {
            foreach (string word in words)
            {
                int split = word.IndexOf('=');
                string key = split > 0 ? word.Substring(0, split) : null;
                if (key == null && bareKeys != null)
                    foreach (string bare in bareKeys)
                        if (string.Equals(bare, word, StringComparison.OrdinalIgnoreCase)) key = bare;
                if (key == null) { Words.Add(word); continue; }
                if (!_options.TryGetValue(key, out List<string> values)) _options[key] = values = new List<string>();
                values.Add(split > 0 ? word.Substring(split + 1) : "");
            }
        }

        /// <summary>The positional word at index, or null past the end.</summary>
        public string Word(int index) => index >= 0 && index < Words.Count ? Words[index] : null;
        public string Word(int index, string fallback) => Word(index) ?? fallback;

        public bool Has(string key) => _options.ContainsKey(key);

        /// <summary>The option's last value ("" for a bare key), or fallback when it was not given.</summary>
        public string Get(string key, string fallback = null)
            => _options.TryGetValue(key, out List<string> values) ? values[values.Count - 1] : fallback;

        /// <summary>Every value the option was given, in order; none when it was not given.</summary>
        public IReadOnlyList<string> All(string key)
            => _options.TryGetValue(key, out List<string> values) ? values : Array.Empty<string>();

        public bool TryFloat(string key, out float value) => TryNumber(Get(key), out value);

        /// <summary>The option as a number, or fallback when it is missing or no number.</summary>
        public float Float(string key, float fallback) => TryFloat(key, out float value) ? value : fallback;

        public static bool TryNumber(string text, out float value)
            => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>Fills values from comma separated numbers; an empty part keeps the value already
        /// there, so "5,,1" leaves the second. More parts than values, or a part that is no number, fail.</summary>
        public static bool TryNumbers(string text, float[] values)
        {
            if (text == null) return false;
            string[] parts = text.Split(',');
            if (parts.Length > values.Length) return false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Trim().Length == 0) continue;
                if (!TryNumber(parts[i], out float number)) return false;
                values[i] = number;
            }
            return true;
        }

        /// <summary>"2-5" or "2,5" gives 2 and 5; one number gives it as both ends. A minus sign
        /// that starts a number is a sign, so "-5--2" gives -5 and -2.</summary>
        public static bool TryRange(string text, out float low, out float high)
        {
            low = high = 0f;
            if (text == null) return false;
            int split = text.IndexOf(',');
            for (int i = 1; split < 0 && i < text.Length; i++)
                if (text[i] == '-' && text[i - 1] != '-' && char.ToLowerInvariant(text[i - 1]) != 'e') split = i;
            if (split < 0) { if (!TryNumber(text, out low)) return false; high = low; return true; }
            return TryNumber(text.Substring(0, split), out low) && TryNumber(text.Substring(split + 1), out high);
        }
    }
}
