/*
 * Holds the scene references for the solitaire board and relays player moves. Init builds a pool
 * of 53 card views, numbers each tableau pile by its array position, and subscribes the tableau,
 * foundation and stock/waste views to one handler that re-raises their commands through
 * OnGenerateCommand. A listener on OnGenerateCommand therefore gets commands from every pile view
 * without subscribing to each one. SetTheme recolours the board from colour arrays indexed by
 * theme number, and SelectedCard moves the glow highlight from the old card to the new one.
 */
using Solitaire.Game.Model;
using Solitaire.Game.Model.Commands;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class GameView : MonoBehaviour
    {
        public float GameContainerUpPosition;
        public CanvasGroup GameAreaCanvasGroup;
        public CanvasGroup AllCanvasGroup;
        /// <summary>
        /// BackgroundColor, KColor, ArrowsColor and CardPlaceColor are all indexed by the theme
        /// number in SetTheme, so each needs an entry for every theme index that gets passed in.
        /// </summary>
        public Color[] BackgroundColor;
        public Image Background;
        public Color[] KColor;
        public Image[] KImages;
        public Color[] ArrowsColor;
        public Image[] ArrowsImages;
        public Color[] CardPlaceColor;
        public Image[] CardPlaceImages;
        public GameObject[] Borders;
        public GameObject[] MenuBackgrounds;

        public GameObject GameContainer;
        public TableauView[] TableauPileViews;
        public FoundationView FoundationView;
        public StockWasteView StockWasteView;
        public OpponentsFoundation OpponentsFoundationView;

        public CardView CardPrefab;

        public GameMenuView MenuView;

        private bool init;
        private CardView selectedCard;
        public GameObjectPool<CardView> CardPool;

        public Solitaire.Global.View.BlurredBackground BlurredBackground;

        public event System.Action<IGameCommand> OnGenerateCommand;
        public CardView GhostCard { get; set; }

        /// <summary>
        /// Setting this turns the glow off on the previous selection and on for the new one;
        /// assigning null only clears the highlight.
        /// </summary>
        public CardView SelectedCard
        {
            get
            {
                return selectedCard;
            }

            set
            {
                if (selectedCard != null)
                {
                    selectedCard.GlowActive = false;
                }
                if (value != null)
                {
                    value.GlowActive = true;
                }
                selectedCard = value;
            }
        }

        private void Start()
        {
            Init();
        }

        public void Init()
        {
            // Start and outside callers may both reach Init; without this guard the pool would be
            // rebuilt and every pile handler subscribed twice, raising each command twice.
            if (init)
            {
                return;
            }
            CardPool = new GameObjectPool<CardView>(CardPrefab, 53);
            for (int i = 0; i < TableauPileViews.Length; i++)
            {
                // The pile index is the array position, so the order of TableauPileViews in the
                // inspector sets the pile numbering.
                TableauPileViews[i].TableauPileIndex = i;
                TableauPileViews[i].OnGenerateCommand += callOnGenerateCommand;
            }
            FoundationView.OnGenerateCommand += callOnGenerateCommand;
            StockWasteView.OnGenerateCommand += callOnGenerateCommand;
            init = true;
        }

        private void callOnGenerateCommand(IGameCommand command)
        {
            // With no subscriber the command is dropped without error.
            if (OnGenerateCommand != null)
            {
                OnGenerateCommand(command);
            }
        }

        public void MoveGameContainer()
        {
            GameContainer.transform.localPosition = new Vector3(0, GameContainerUpPosition);
        }

        public void SetTheme(int i)
        {
            Background.color = BackgroundColor[i];
            for (int j = 0; j < KImages.Length; j++)
            {
                KImages[j].color = KColor[i];
            }
            for (int j = 0; j < ArrowsImages.Length; j++)
            {
                ArrowsImages[j].color = ArrowsColor[i];
            }
            for (int j = 0; j < CardPlaceImages.Length; j++)
            {
                CardPlaceImages[j].color = CardPlaceColor[i];
            }
            // Only the entry whose index equals the theme is shown, e.g. theme 1 activates
            // Borders[1] and hides the rest; null entries are skipped, so the array may have gaps.
            for (int j = 0; j < Borders.Length; j++)
            {
                if (Borders[j] != null)
                {
                    Borders[j].SetActive(i == j);
                }
            }
            for (int j = 0; j < MenuBackgrounds.Length; j++)
            {
                if (MenuBackgrounds[j] != null)
                {
                    MenuBackgrounds[j].SetActive(i == j);
                }
            }
        }
    }
}
