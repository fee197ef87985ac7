/*
 * Extends the sliding panel so its card views get InitDecoration each time the panel is opened
 * from hidden.
 */
using Solitaire.Game.View;

namespace Solitaire.Global.View
{

    public class SlidingMenuWithCards : SlidingMenu
    {
        public CardView[] Cards;


        void Start()
        {
            Init();
        }

        public override void Show()
        {
            // Only when inactive, so calling Show on a visible panel does not reset the card
            // decorations.
            if (!gameObject.activeSelf)
            {
                for (int c = 0; c < Cards.Length; c++)
                {
                    Cards[c].InitDecoration();
                }
            }
            base.Show();
        }
    }
}
