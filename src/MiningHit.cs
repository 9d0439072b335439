namespace CyriBex.Cheats
{
    public static class MiningHit
    {
        /// <summary>
        /// A hit vein mining sent on to the rest of a vein: it raises no skill (-1) and pushes
        /// nothing, so its effects are kept quiet. The swing that breaks a solid rock raises no
        /// skill either, but keeps its weapon's push, so its effects still play.
        /// </summary>
        public static bool IsVeinFollowUp(HitData hit)
            => hit != null && hit.m_skillRaiseAmount < 0f && hit.m_pushForce == 0f && hit.m_radius == 0f;
    }
}
