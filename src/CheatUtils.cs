namespace CyriBex.Cheats
{
    public static class CheatUtils
    {
        /// <summary>Sets or clears the object's cheat mark, the flag MarkZdo counts as a marked piece.</summary>
        public static void SetCheated(ZDO zdo, bool cheated)
        {
            if (zdo != null) zdo.Set(ZDOVars.s_cheated, cheated ? 1 : 0);
        }
    }
}
