namespace CyriBex.Cheats
{
    /// <summary>What the delete key does to the aimed object (DestroyRules.Aim).</summary>
    public enum DeleteAim
    {
        /// <summary>Not a networked object: nothing to delete.</summary>
        Nothing,
        /// <summary>Protected: players, graves, altars and world locations stay.</summary>
        Kept,
        /// <summary>Networked and not protected: deleted.</summary>
        Delete,
    }
}
