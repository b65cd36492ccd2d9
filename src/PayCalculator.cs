/*
 * Pay is three times the sum of all skill levels. For example, levels totalling 40 give 120.
 */
using RimWorld;
using Verse;

namespace Slavers {
    public static class PayCalculator {
        public static int CalculatePay(Pawn p) {
            int level = 0;
            foreach (SkillRecord sr in p.skills.skills) {
                level += sr.level;
            }
            return level * 3;
        }
    }
}
