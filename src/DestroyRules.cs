/*
 * Holds the pure checks behind ground-drop removal and the aimed delete tool: what counts as a
 * loose drop within 30 units, whether a hit is within interact reach, and whether an aimed object
 * is deleted, kept or ignored.
 */
namespace CyriBex.Cheats
{
  public static class DestroyRules
  {
    public const float GroundRadius = 30f;
    public const int DropLimit = 100;

    public static bool Enabled(bool on, bool allowed) => on && allowed;

    public static bool GroundItem(bool networked, bool piece, bool swimmingFish, float distance) =>
      networked && !piece && !swimmingFish && distance <= GroundRadius;

    public static bool LooseDrop(bool networked, bool piece, bool swimmingFish, bool container, bool tombstone, float distance) =>
      !container && !tombstone && GroundItem(networked, piece, swimmingFish, distance);

    /// <summary>
    /// Strict less-than: with reach 5 and offset 1, a distance of 6 is out of reach.
    /// </summary>
    public static bool InReach(float distance, float reach, float offset) => distance < reach + offset;

    public static DeleteAim Aim(bool networked, bool player, bool grave, bool altar, bool location)
    {
      // Protected objects are kept before networking is even considered, so a networked player is
      // never deleted.
      if (player || grave || altar || location) return DeleteAim.Kept;
      return networked ? DeleteAim.Delete : DeleteAim.Nothing;
    }
  }
}
