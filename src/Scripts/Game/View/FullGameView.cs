/*
 * Component holding a GameView reference set in the inspector.
 */
using UnityEngine;

namespace Solitaire.Game.View 
{
    public class FullGameView : MonoBehaviour
    {
        public GameView     GameView;
    }
}
