/*
 * Inspector tab for a Building_PMarker that shows one text field for editing the marker's name.
 * The prisoner tab lists transfer targets by this name.
 */
using System;
using UnityEngine;
using Verse;

namespace Slavers
{
    internal class ITab_PMarker_Name : ITab
    {
        private static readonly Vector2 WinSize = new Vector2(300f, 100f);

        public ITab_PMarker_Name()
        {
            size = WinSize;
            labelKey = "slavers.PMarkerTab";
        }

        protected override void FillTab()
        {
            var pw = SelThing as Building_PMarker;
     
            Text.Font = GameFont.Small;
            var canvas = new Rect(10f, 10f, size.x - 10f, size.y - 10f);
            var innerRect = GenUI.GetInnerRect(canvas);
            GUI.BeginGroup(innerRect);

            Widgets.Label(new Rect(0, 5, size.x / 2, 30), "Prison name:");
            // The current name is cut to its first 20 characters before it is shown, so longer
            // input is trimmed on the next redraw. markerName must not be null, because Length and
            // Substring are called on it.
            pw.markerName = Widgets.TextField(new Rect(90, 0, size.x / 2, 30), pw.markerName.Substring(0, Math.Min(pw.markerName.Length, 20)));

            GenUI.AbsorbAllInput();

            GUI.EndGroup();
        }
    }
}
