/*
 * Inspector tab for enslaved colonists that reads a CompMischeviousPawn and draws its discipline
 * state, its mischief chance, rows for the factors that raise that chance, and radio buttons for
 * the slave interaction mode. The factor values come from four Calc methods on the component. They
 * are cached in fields and recomputed only after 600 ticks or when the selected pawn changes.
 * Detail rows are stacked 20 pixels apart from y 145, below the fixed Enslaved row.
 */
using UnityEngine;
using RimWorld;
using Verse;

namespace Slavers
{
    class ITab_pawn_Slave : ITab
    {
        /// <summary>
        /// Shown only for pawns that are colonists, of the Slave pawn kind and not held as
        /// prisoners of the colony.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                if (this.SelPawn.IsColonist && this.SelPawn.kindDef == PawnKindDefOf.Slave && !this.SelPawn.IsPrisonerOfColony)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Game tick of the last bonus calculation. Together with cachedPawn it decides when
        /// FillTab recomputes the bonuses.
        /// </summary>
        int cachedTimer = 0;
        Pawn cachedPawn;
        /// <summary>
        /// Cached percentage points from the component's Calc methods. FillTab divides each by 100
        /// for display and draws a row only when the value is above zero.
        /// </summary>
        float facBonus = 0;
        float armedBonus = 0;
        float noCollarBonus = 0;
        float outsideBonus = 0;
        public ITab_pawn_Slave()
        {
            this.size = new Vector2(300f, 450f);
            this.labelKey = "slavers.SlaveTab";
        }

        /// <summary>
        /// Draws nothing at all when the selected pawn has no CompMischeviousPawn.
        /// </summary>
        protected override void FillTab()
        {
            var cmp = SelPawn.GetComp<CompMischeviousPawn>();
            if (cmp != null)
            {
                int curTicks = Find.TickManager.TicksGame;
                if (cmp.isDisciplined(curTicks))
                {
                    Text.Font = GameFont.Medium;
                    var staColorStart = GUI.contentColor;
                    GUI.contentColor = new Color(0, 1, 0, 1);
                    Widgets.Label(new Rect(10, 10, size.x - 10, 30), "Disciplined (" + cmp.getDisciplinedDurationString(curTicks) + ")");
                    GUI.contentColor = staColorStart;
                }
                else
                {
                    Text.Font = GameFont.Medium;
                    var staColorStart = GUI.contentColor;
                    GUI.contentColor = new Color(1, 0, 0, 1);
                    Widgets.Label(new Rect(10, 10, size.x - 10, 30), "Undisciplined");
                    GUI.contentColor = staColorStart;
                }

                // chanceForMischeif is printed as-is with a percent sign appended, unlike the
                // detail rows, which are scaled and formatted by ToStringPercent.
                Widgets.Label(new Rect(10, 40, size.x - 30, 30), "Mischief chance: " + cmp.chanceForMischeif + "%");

                Text.Font = GameFont.Small;
                Widgets.Label(new Rect(10, 90, 100, 20), "Details");
                Widgets.DrawLineHorizontal(0, 110, size.x);
                
                // The Enslaved row is always drawn with a fixed 3 / 100 = 0.03, shown as 3%.
                RenderDetail(125, "Enslaved", 3 / 100f);

                int cur = 145;
                // Recompute when more than 600 ticks have passed or a different pawn is selected.
                // For example, after a calculation at tick 1000 the cache is reused through tick
                // 1600 and refreshed from tick 1601.
                if (cachedTimer + 600 < Find.TickManager.TicksGame || cachedPawn != SelPawn)
                {
                    cachedPawn = SelPawn;
                    facBonus = cmp.CalcFactionPrisonerBonus(SelPawn);
                    armedBonus = cmp.CalcArmedBonus(SelPawn);
                    noCollarBonus = cmp.CalcNoCollarBonus(SelPawn);
                    outsideBonus = cmp.CalcOutsideBonus(SelPawn);
                    cachedTimer = Find.TickManager.TicksGame;
                }

                if (facBonus > 0)
                {
                    RenderDetail(cur, "Scheming", facBonus / 100f);
                    cur += 20;
                }
                if (armedBonus > 0)
                {
                    // The label is chosen from the value alone: exactly 10 reads as melee, and any
                    // other positive value reads as a gun.
                    if (armedBonus == 10)
                    {
                        RenderDetail(cur, "Armed (melee)", armedBonus / 100f);
                    }
                    else
                    {
                        RenderDetail(cur, "Armed (gun)", armedBonus / 100f);
                    }
                    cur += 20;
                }
                if (noCollarBonus > 0)
                {
                    RenderDetail(cur, "No slave collar", noCollarBonus / 100f);
                    cur += 20;
                }
                if (outsideBonus > 0)
                {
                    RenderDetail(cur, "Outdoors", outsideBonus / 100f);
                    cur += 20;
                }

                // The reason line goes directly under the last drawn detail row, at the running
                // offset cur.
                if (cmp.isDisciplined(curTicks))
                {
                    RenderDisciplineReason(cur, cmp.disciplinedReason);
                }

                RenderSlaveInteractions(SelPawn, cmp);
            }
        }

        /// <summary>
        /// Draws one detail row inside a GUILayout area at y: the name right-aligned in the left
        /// half, and the impact in red in the right half, formatted by ToStringPercent (0.1 shows
        /// as 10%). The previous content colour is restored so later labels are unaffected.
        /// </summary>
        private void RenderDetail(int y, string name, float impact)
        {
            GUIStyle gsLeft = new GUIStyle(Text.CurFontStyle);
            gsLeft.alignment = TextAnchor.MiddleRight;
            GUIStyle gsRight = new GUIStyle(Text.CurFontStyle);
            gsRight.alignment = TextAnchor.MiddleLeft;

            GUILayout.BeginArea(new Rect(10, y, size.x-10, 25));
            Text.Font = GameFont.Small;
            GUI.Label(new Rect(0, 0, size.x / 2 - 10, 25), name, gsLeft);
            var colorStart = GUI.contentColor;
            GUI.contentColor = new Color(1, 0, 0, 1);
            GUI.Label(new Rect(size.x / 2, 0, size.x / 2 - 10, 25), impact.ToStringPercent(), gsRight);
            GUI.contentColor = colorStart;
            GUILayout.EndArea();
        }

        /// <summary>
        /// Draws the discipline reason centred and in green at y. Unlike RenderDetail it uses tab
        /// coordinates starting at x 0 rather than a layout area.
        /// </summary>
        private void RenderDisciplineReason(int y, string reason)
        {
            GUIStyle gsLeft = new GUIStyle(Text.CurFontStyle);
            gsLeft.alignment = TextAnchor.MiddleCenter;
            Text.Font = GameFont.Small;
            var colorStart = GUI.contentColor;
            GUI.contentColor = new Color(0, 1, 0, 1);
            GUI.Label(new Rect(0, y, size.x-30, 25), reason, gsLeft);
            GUI.contentColor = colorStart;
        }

        /// <summary>
        /// Draws a boxed section anchored 150 pixels above the tab's bottom with one radio button
        /// per SLAVE_INTERACTIONS value. Clicking a button writes that value straight into the
        /// component's interactionMode.
        /// </summary>
        private void RenderSlaveInteractions(Pawn p, CompMischeviousPawn cmp)
        {
            Rect r = new Rect(10, size.y-150f, size.x - 20, 140);
            Widgets.DrawMenuSection(r, true);
            var innerRect = r.ContractedBy(15);
            GUI.BeginGroup(innerRect);
            var r2 = new Rect(0f, 0f, innerRect.width, 30f);
            foreach (var mode in System.Enum.GetValues(typeof(SLAVE_INTERACTIONS)))
            {
                SLAVE_INTERACTIONS interactionMode = (SLAVE_INTERACTIONS)mode;
                if (Widgets.LabelRadioButton(r2, CompMischeviousPawn.GetLabel(interactionMode), cmp.interactionMode == interactionMode))
                {
                    cmp.interactionMode = interactionMode;
                }
                // Rows are 30 pixels high but step down by 28, so neighbouring buttons overlap by
                // 2 pixels.
                r2.y += 28f;
            }

            GUI.EndGroup();
        }
    }
}
