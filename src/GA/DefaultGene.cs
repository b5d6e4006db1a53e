/*
 * Builds a starting gene from hand-picked path, platform and fight values. Each value passes
 * through the rounding, clamping setters, so some read back differently. Fields left unset keep
 * raw 0, their minimum.
 */
namespace BrariTro.GA {
    public class DefaultGene : BitGene {
        public DefaultGene() {
            // параметры поиска пути
            MaxXdist = 0.30f;
            // 1.6 exceeds the three-bit range and reads back as 0.392.
            MaxYdist = 1.6f;
            OverY = 0.05f;
            // параметры платформера
            ChanceToFallDown = 0.5f;
            PlatformChance0 = 1;
            PlatformChance1 = 0.9f;
            PlatformDistance0 = 0.12f;
            PlatformDistance1 = 0.06f;
            PlatformDistance2 = 0.06f;

            SideJumpChance0 = 0.9f;
            SideJumpChance1 = 0.8f;
            SideJumpDist0 = 0.2f;
            SideJumpDist1 = 0.1f;
            SideJumpDist2 = 1.2f;
            SideJumpDist3 = 0.5f;
            // параметры боя

            FightMaxYdist = 0.25f;

            FightFP = 8;
            FightFPmul = 3;
            FightFPfirst = 3;
            Defence = false; // лучше выкл
            FightDist0 = 0.05f;
            FightDist1 = 0.34375f + 0.13312f;
            FightDist2 = 0.5f;
        }
    }
}
