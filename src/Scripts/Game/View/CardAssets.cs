/*
 * Asset holding the suit and rank sprite arrays for card visuals.
 */
using UnityEngine;

namespace Solitaire.Game.View 
{
    public class CardAssets : ScriptableObject
    {
        public Sprite[]     Suits;
        public Sprite[]     Ranks;
    }
}
