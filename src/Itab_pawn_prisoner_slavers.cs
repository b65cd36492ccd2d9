/*
 * Replacement prisoner tab that redraws the vanilla recruitment checkboxes and interaction modes
 * and adds two things. The first is a transfer button that lets the player pick a named
 * Building_PMarker; the choice is stored in the pawn's CompSlavers as a pending haul. The second
 * is an extra Enslave radio button that stores a custom integer in the prisoner's interaction
 * mode. Named markers are gathered on demand and cached in a list, which is dropped every frame
 * the transfer button is not pressed.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using UnityEngine;

namespace Slavers
{
    internal class Itab_pawn_prisoner_slavers: ITab_Pawn_Prisoner
    {
        /// <summary>
        /// Named markers found by GetPMarkers. Null means they must be looked up again.
        /// </summary>
        List<KeyValuePair<string, Building_PMarker>> cached = null;

        public Itab_pawn_prisoner_slavers()
        {
            this.size = new Vector2(300f, 450f);
        }
        protected override void FillTab()
        {
            ConceptDatabase.KnowledgeDemonstrated(ConceptDefOf.PrisonerTab, KnowledgeAmount.SpecificInteraction);
            Text.Font = GameFont.Small; 
            Rect recruitTab = new Rect(0f, 0f, this.size.x, this.size.y).ContractedBy(10f);
            GUI.BeginGroup(recruitTab);
            Rect position = new Rect(0f, 0f, recruitTab.width, 35f);
            Widgets.Label(position, "RecruitmentDifficulty".Translate() + ": " + this.SelPawn.guest.PrisonerRecruitDifficulty.ToString("##0"));
            Rect rect2 = new Rect(50f, position.yMax, recruitTab.width - 100f, 30f);
            Widgets.LabelCheckbox(rect2, "GetsFood".Translate(), ref this.SelPawn.guest.getsFood, false);
            rect2.y += 30f;
            Widgets.LabelCheckbox(rect2, "ShouldTryToRecruit".Translate(), ref this.SelPawn.guest.tryRecruit, false);
            rect2.y += 30f;
            Widgets.LabelCheckbox(rect2, "DoctorsCare".Translate(), ref this.SelPawn.guest.doctorsCare, false);
            // Medicine is forced off whenever doctors' care is off, and the medicine checkbox is
            // disabled in that case, so the two settings cannot disagree.
            if (!this.SelPawn.guest.doctorsCare)
            {
                this.SelPawn.guest.getsMedicine = false;
            }
            rect2.y += 30f;
            Widgets.LabelCheckbox(rect2, "GetsMedicine".Translate(), ref this.SelPawn.guest.getsMedicine, !this.SelPawn.guest.doctorsCare);


            float y = rect2.y + 30;
            // Half-width button centred under the checkboxes, shrunk by 10 on every side.
            Rect buttonRect = new Rect(size.x / 4 - 10, y, size.x / 2, 50).ContractedBy(10);
            var comp = SelPawn.GetComp<CompSlavers>();
            if (comp != null)
            {
                // With no transfer pending, the tab offers to start one. With a transfer pending,
                // it offers to cancel it and names the target marker.
                if (!comp.needsHauledToBed)
                {
                    if (Widgets.TextButton(buttonRect, "Transfer prisoner"))
                    {
                        var options = this.GenOptions();
                        // With no named markers, the menu gets a single option with a null action
                        // that tells the player to name a security camera first.
                        if (options.Count == 0)
                        {
                            options.Add(new FloatMenuOption("Add and name a security camera first", null));
                        }
                        Find.LayerStack.Add(new Layer_FloatMenu(options, false));
                    }
                    else
                    {
                        // Clearing the cache on every frame without a click means the next click
                        // rebuilds the list and picks up new or renamed markers.
                        cached = null;
                    }
                }
                else
                {
                    // Cancelling clears both fields together, leaving no target behind once
                    // needsHauledToBed is false.
                    if (Widgets.TextButton(buttonRect, "Cancel Transfer"))
                    {
                        comp.needsHauledToBed = false;
                        comp.haulTarget = null;
                    }
                    GUILayout.BeginArea(new Rect(0, buttonRect.y + 30, size.x - 10, 30));
                    GUIStyle gsLeft = new GUIStyle(Text.CurFontStyle);
                    gsLeft.alignment = TextAnchor.MiddleCenter;
                    // No destination line is drawn while a transfer is pending without a target.
                    if (comp.haulTarget != null)
                    {
                        GUI.Label(new Rect(0, 0, size.x - 20, 30), "Transferring to " + comp.haulTarget.markerName, gsLeft);
                    }
                    GUILayout.EndArea();
                }
            }
            // Reserves 75 pixels below the button row for the button and the transfer label before
            // the interaction section begins.
            y += 75;

            // The section fills the remaining height of the outer group below y.
            Rect r = new Rect(0, y, recruitTab.width, recruitTab.height - y);
            Widgets.DrawMenuSection(r, true);
            Rect innerRect = r.ContractedBy(10);

            

            GUI.BeginGroup(innerRect);
            Rect r2 = new Rect(0f, 0f, innerRect.width, 30f);
            foreach (var mode in System.Enum.GetValues(typeof(PrisonerInteractionMode)))
            {
                PrisonerInteractionMode interactionMode = (PrisonerInteractionMode)mode;
                if (Widgets.LabelRadioButton(r2, interactionMode.GetLabel(), this.SelPawn.guest.interactionMode == interactionMode))
                    this.SelPawn.guest.interactionMode = interactionMode;
                r2.y += 28f;
            }

            // Enslave is stored by casting WorkGiver_SlaverWarden.PRISONER_ENSLAVE to
            // PrisonerInteractionMode and recognised by comparing the mode as an int. It is drawn
            // one row below the last vanilla mode.
            if (Widgets.LabelRadioButton(r2, "Enslave", (int)this.SelPawn.guest.interactionMode == WorkGiver_SlaverWarden.PRISONER_ENSLAVE))
            {
                this.SelPawn.guest.interactionMode = (PrisonerInteractionMode)WorkGiver_SlaverWarden.PRISONER_ENSLAVE;
            }
                // The two EndGroup calls close the inner section group and then the outer tab
                // group opened at the top.
                GUI.EndGroup();
            GUI.EndGroup();
        }

        /// <summary>
        /// Returns the colony's markers whose names are not blank after trimming, each keyed by its
        /// name, and caches the list until FillTab clears it. Markers that share a name produce
        /// separate entries with the same label.
        /// </summary>
        List<KeyValuePair<string, Building_PMarker>> GetPMarkers()
        {
            if (cached == null)
            {
                var list = new List<KeyValuePair<string, Building_PMarker>>();
                foreach (var pm in Find.ListerBuildings.AllBuildingsColonistOfClass<Building_PMarker>())
                {
                    if (pm.markerName != null && pm.markerName.Trim().Length > 0)
                    {
                        list.Add(new KeyValuePair<string, Building_PMarker>(pm.markerName, pm));
                    }
                }
                cached = list;
                return list;
            }
            else
            {
                return cached;
            }
        }

        /// <summary>
        /// Builds one float-menu option per named marker. Choosing an option marks the selected
        /// pawn for hauling, with that marker as its target.
        /// </summary>
        List<FloatMenuOption> GenOptions()
        {
            List<FloatMenuOption> list = new List<FloatMenuOption>();

            foreach (var kvp in GetPMarkers())
            {
                UnityEngine.Debug.Log(kvp.Key);
                // Copied to a local so each lambda captures its own marker instead of a shared
                // loop variable.
                KeyValuePair<string, Building_PMarker> localKvp = kvp;
                list.Add(new FloatMenuOption(kvp.Key, () =>
                {
                    // SelPawn is read when the option is chosen, not when the menu was built.
                    var comp = this.SelPawn.GetComp<CompSlavers>();
                    if (comp != null)
                    {
                        comp.needsHauledToBed = true;
                        comp.haulTarget = localKvp.Value;
                    }
                }));
            
            }
            return list;
        }
    }
}
