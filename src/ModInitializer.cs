/*
 * Replaces the keyed game-start text with the mod's own story. Constructing the ModInitializer tab
 * creates a Unity object that carries GameStartMessageSetter. That component's Update waits until
 * a language is active, then swaps in the one entry and destroys its own object, so the
 * replacement is made only once.
 */
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Slavers {
    public class ModInitializer : ITab {
        public ModInitializer() {
            UnityEngine.GameObject obj = new UnityEngine.GameObject();
            obj.AddComponent<GameStartMessageSetter>();
        }

        /// <summary>
        /// The tab draws nothing; its only effect comes from the constructor.
        /// </summary>
        protected override void FillTab() {
        }
    }

    public class GameStartMessageSetter : MonoBehaviour {
        void Update() {
            if (LanguageDatabase.activeLanguage != null) {
                // Removing the key first keeps Add from throwing when the key is already present.
                LanguageDatabase.activeLanguage.keyedReplacements.Remove("GameStartDialog");
                LanguageDatabase.activeLanguage.keyedReplacements.Add("GameStartDialog", newGameStartMsg);
                GameObject.Destroy(gameObject);
            }
        }

        static string newGameStartMsg = "Well, that didn't go exactly as planned.\n\nWhat you thought was an unarmed merchant vessel orbiting a barely-inhabited rimworld turned out to be a trap, brimming with Navy space marines that sprung an ambush as soon as you boarded. Your old pirate clan has been cut to pieces and only by some miracle did your boarding party manage to hijack three of the ship's escape pods.\n\nThe Feds won't be looking for three stragglers on this backwater, so for the time being you've survived.";
    }
}
