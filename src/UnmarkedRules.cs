/*
 * Stateless decision helpers: each method turns the flags, hashes, revisions and times its callers
 * pass in into a yes/no answer or a delay. The constants set the ten queued slots, the retry
 * delays in seconds, and a type name and method name given as strings.
 */
using System;

namespace CyriBex.Cheats;

public static class UnmarkedRules
{
    public const int PieceSlots = 10;
    public const float FirstDelay = .3f, RetryDelay = 1f, OwnerRetryDelay = 5f;
    public const string ViewerType = "CyriBex.Inventory.ChestShare", ViewerMethod = "Viewed";
    /// <summary>
    /// The item flags and the ten numbered item slots are checked whether or not objects is set.
    /// The root mark and the queued slots count only when objects is true.
    /// </summary>
    public static bool MayBeMarked(bool objects, bool inventory, bool item, Func<int, bool> numberedItem, bool rootMark, Func<int, bool> queuedMark)
    {
        if (inventory || item) return true;
        for (int slot = 0; slot < PieceSlots; slot++)
            if (numberedItem(slot)) return true;
        if (!objects) return false;
        if (rootMark) return true;
        for (int slot = 0; slot < PieceSlots; slot++) if (queuedMark(slot)) return true;
        return false;
    }
    /// <summary>
    /// The unsigned subtraction tests queuedFirst &lt;= hash &lt; queuedFirst + 10 in one compare.
    /// With queuedFirst 100, hash 103 gives 3 (true), and hash 99 wraps to a huge value (false).
    /// </summary>
    public static bool IsPieceMark(int hash, int cheated, int queuedFirst) => hash == cheated || (uint)(hash - queuedFirst) < (uint)PieceSlots;
    public static bool LiveActive(bool enabled, bool live, bool authoritative) => enabled && live && authoritative;
    public static bool RefuseWrite(bool liveActive, bool objects, int value, bool pieceMark) => liveActive && objects && value != 0 && pieceMark;
    public static bool Defer(bool owner, bool inUse, bool ownerConnected, bool container = false, bool viewed = false) => Defer(owner, inUse, ownerConnected, container, viewed, null);
    public static bool Defer(bool owner, bool inUse, bool ownerConnected, bool container, bool viewed, Action requestRelease)
    {
        // A viewed target defers even for the owner, and this is checked before anything else.
        if (viewed) return true;
        if (owner || !ownerConnected || (!inUse && !container)) return false;
        // requestRelease runs only for a container that reaches deferral. The shorter overload
        // passes null, so it never asks for a release.
        if (container && requestRelease != null) requestRelease();
        return true;
    }
    public static float RetryAfter(bool inUse, bool viewed = false) => inUse || viewed ? RetryDelay : OwnerRetryDelay;
    public static bool IsReleaseSender(object server, object sender) => ReferenceEquals(server, sender);
    public static bool ReleaseRequestStale(float now, float until, ushort revision, ushort expectedRevision) => now >= until || revision != expectedRevision;
    public static bool ReleaseRetryDue<T>(float now, float next, T chest, Func<T, bool> viewed) => !(now < next) && !viewed(chest);
    public static bool MayRelease(bool owner, bool inUse, bool unloaded, ushort revision, int expectedRevision, uint dataRevision, uint expectedDataRevision)
        => owner && !inUse && unloaded && revision != ushort.MaxValue && revision == expectedRevision && dataRevision == expectedDataRevision;
    public static bool Released(bool hasOwner, ushort revision, ushort expectedRevision) => !hasOwner && revision == expectedRevision + 1;
    public static bool LoadedWaits(bool owner, uint loadedRevision, uint storedRevision) => !owner || loadedRevision != storedRevision;
    public static bool Counts(bool objects, int items, int pieces) => items > 0 || objects && pieces > 0;
}
