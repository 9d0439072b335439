/*
 * Formats admin output and menu rows for display. Shown splits every answer into lines, drops
 * blank ones, cuts any line longer than 140 characters to 139 plus an ellipsis, and keeps only the
 * last 12 lines. Menu keeps non-empty names that contain the query, ignoring case, and stops at
 * 200 rows. WithFirstValue swaps a leading bare value for a name.
 */
using System;
using System.Collections.Generic;

namespace CyriBex.Cheats
{
  public static class AdminWindowRules
  {
    public const int MaxLines = 12;
    public const int MaxLineChars = 140;
    public const int MaxMenuRows = 200;

    public static string Shown(IReadOnlyList<string> answers)
    {
      var lines = new List<string>();
      foreach (string answer in answers)
        foreach (string source in (answer ?? "").Split('\n'))
        {
          if (string.IsNullOrWhiteSpace(source)) continue;
          lines.Add(source.Length > MaxLineChars ? source.Substring(0, MaxLineChars - 1) + "…" : source);
        }
      // The oldest lines are removed, so the newest 12 stay on screen; for example, 15 lines lose
      // their first 3.
      if (lines.Count > MaxLines) lines.RemoveRange(0, lines.Count - MaxLines);
      return string.Join("\n", lines);
    }

    public static List<string> Menu(IReadOnlyList<string> names, string query)
    {
      var rows = new List<string>();
      foreach (string name in names)
      {
        if (string.IsNullOrEmpty(name)) continue;
        if (!string.IsNullOrEmpty(query) && name.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0) continue;
        rows.Add(name);
        if (rows.Count == MaxMenuRows) break;
      }
      return rows;
    }

    public static string WithFirstValue(string values, string name)
    {
      string text = (values ?? "").TrimStart();
      int space = text.IndexOf(' ');
      string first = space < 0 ? text : text.Substring(0, space);
      // An empty or key=value first token is kept and the name is put before it: ("a=1 b", "x")
      // gives "x a=1 b", while ("10 a=1", "x") replaces 10 and gives "x a=1".
      if (first.Length == 0 || first.IndexOf('=') >= 0) return (name + " " + text).TrimEnd();
      return name + (space < 0 ? "" : text.Substring(space));
    }
  }
}
