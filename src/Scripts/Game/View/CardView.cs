/*
 * Draws one card on a UI canvas and turns pointer input into events: a click or drag on a face-up,
 * interactable card raises OnClick, OnStartDrag and OnStopDrag for listeners to act on. The card's
 * ICardPlace (a TableauView when it sits in a pile) decides where it rests. At the end of a drag
 * the card goes back there through MoveToPlace, unless a listener has already moved it. Motion
 * uses DOTween, and each new move or drag kills the tween already running. Setting Card or FaceUp
 * redraws the face at once.
 */
using System;
using DG.Tweening;
using Solitaire.Game.Model;
using Solitaire.Global.Sound;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(BoxCollider2D))]
    public class CardView : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public CardAssets Assets;
        public Image BackImage;
        public Image SuitImage;
        public Image RankImage;
        public Image GlowImage;
        /// <summary>
        /// Seconds for one move; Move multiplies it by durationMultiplier.
        /// </summary>
        public float MoveDuration = 0.25f;

        private Card card;
        private bool faceUp = true;
        private ICardPlace cardPlace;
        private bool dragging;
        private Vector3 dragOffset;

        public event Action<CardView> OnClick;
        public event Action<CardView> OnStartDrag;
        public event Action<CardView> OnStopDrag;
        public event Action<CardView> OnDeselected;

        public Card Card
        {
            get { return this.card; }
            set
            {
                this.card = value;
                this.UpdateFace();
            }
        }

        public bool FaceUp
        {
            get { return this.faceUp; }
            set
            {
                this.faceUp = value;
                this.UpdateFace();
            }
        }

        public ICardPlace CardPlace
        {
            get { return this.cardPlace; }
            set
            {
                this.cardPlace = value;
                // Null when the place is not a tableau pile, which makes TableauPileIndex return
                // -1.
                this.TableauPileView = value as TableauView;
                // Assigning any place, including null, turns input back on for this card.
                this.Interactable = true;
            }
        }

        public TableauView TableauPileView { get; set; }

        /// <summary>
        /// Set only through SetTableau; assigning CardPlace directly leaves the previous index in
        /// place.
        /// </summary>
        public int IndexInTableauPile { get; private set; }

        public int TableauPileIndex
        {
            get { return this.TableauPileView != null ? this.TableauPileView.TableauPileIndex : -1; }
        }

        public Color GlowColor
        {
            get { return this.GlowImage.color; }
            set { this.GlowImage.color = value; }
        }

        public bool GlowActive
        {
            get { return this.GlowImage.gameObject.activeSelf; }
            set { this.GlowImage.gameObject.SetActive(value); }
        }

        public CanvasGroup CanvasGroup
        {
            get { return this.GetComponent<CanvasGroup>(); }
        }

        public BoxCollider2D BoxCollider
        {
            get { return this.GetComponent<BoxCollider2D>(); }
        }

        public float Alpha
        {
            get { return this.CanvasGroup.alpha; }
            set { this.CanvasGroup.alpha = value; }
        }

        /// <summary>
        /// Reads blocksRaycasts alone; the setter keeps interactable and blocksRaycasts in step, so
        /// the two always agree after a set.
        /// </summary>
        public bool Interactable
        {
            get { return this.CanvasGroup.blocksRaycasts; }
            set
            {
                this.CanvasGroup.interactable = value;
                this.CanvasGroup.blocksRaycasts = value;
            }
        }

        /// <summary>
        /// Walks up to the root of the hierarchy; a dragged card is reparented here, so it is no
        /// longer a child of its pile while it follows the pointer.
        /// </summary>
        public Transform TopParent
        {
            get
            {
                Transform top = this.transform;
                while (top.parent != null)
                {
                    top = top.parent;
                }
                return top;
            }
        }

        public void SetTableau(TableauView tableauView, int index)
        {
            this.CardPlace = tableauView;
            this.IndexInTableauPile = index;
        }

        public void SetGlowActive(bool active)
        {
            this.GlowActive = active;
        }

        public void Deselect()
        {
            this.GlowActive = false;
            this.OnDeselected.SafeInvoke(this);
        }

        public void InitDecoration()
        {
            // The integer Random.Range excludes its upper bound, so ids run 0 to 51, all of which
            // Card.FromID accepts.
            this.Card = Card.FromID((byte)UnityEngine.Random.Range(0, 52));
            this.FaceUp = true;
        }

        public void MoveToPlace()
        {
            if (this.cardPlace != null)
            {
                this.cardPlace.PlaceCard(this);
            }
        }

        public void Move(Vector3 localPosition, Transform parent, bool immediatelyChangeParent = true, bool sound = true, float durationMultiplier = 1f)
        {
            // Clearing dragging here lets an OnStopDrag listener that moves the card stop
            // OnEndDrag from sending it back to its old place.
            this.dragging = false;
            // Kills any running tween so two moves never compete for the position.
            this.transform.DOKill();
            // When false, the card keeps its current parent during the flight and is reparented
            // only when the tween completes.
            if (immediatelyChangeParent)
            {
                this.transform.SetParent(parent);
            }
            if (sound)
            {
                SoundManager.PlaySound(SoundManager.Sounds.Card);
            }
            // Tweens in world space to the point that localPosition maps to under parent, then
            // sets the exact local position at the end.
            this.transform.DOMove(parent.TransformPoint(localPosition), this.MoveDuration * durationMultiplier).OnComplete(() =>
            {
                this.transform.SetParent(parent);
                this.transform.localPosition = localPosition;
            });
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (this.faceUp && this.Interactable)
            {
                this.OnClick.SafeInvoke(this);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Face-down or non-interactable cards ignore the whole gesture, because OnDrag and
            // OnEndDrag act only while this flag is set.
            this.dragging = this.faceUp && this.Interactable;
            if (this.dragging)
            {
                this.transform.DOKill();
                this.transform.SetParent(this.TopParent);
                // The offset keeps the grabbed point under the pointer instead of snapping the
                // card's origin to it. SetParent keeps the world position by default, so the
                // offset is measured after reparenting.
                this.dragOffset = this.transform.position - this.PointerToWorld(eventData);
                this.OnStartDrag.SafeInvoke(this);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (this.dragging)
            {
                this.transform.position = this.PointerToWorld(eventData) + this.dragOffset;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (this.dragging)
            {
                this.OnStopDrag.SafeInvoke(this);
                // Checked again because an OnStopDrag listener may have called Move, which clears
                // dragging and takes over placement.
                if (this.dragging)
                {
                    this.MoveToPlace();
                }
                this.dragging = false;
            }
        }

        public override string ToString()
        {
            // Face-down cards print in brackets, e.g. [Seven of Spades].
            return string.Format(this.faceUp ? "{0}" : "[{0}]", this.card);
        }

        private Vector3 PointerToWorld(PointerEventData eventData)
        {
            // Uses the card's own depth from the main camera, so the screen point maps onto the
            // plane the card lies in.
            float depth = Camera.main.WorldToScreenPoint(this.transform.position).z;
            return Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, depth));
        }

        private void UpdateFace()
        {
            // Back and face images are toggled even without a card or assets; the sprites change
            // only when both are set.
            this.BackImage.gameObject.SetActive(!this.faceUp);
            this.SuitImage.gameObject.SetActive(this.faceUp);
            this.RankImage.gameObject.SetActive(this.faceUp);
            if (this.card != null && this.Assets != null)
            {
                this.SuitImage.sprite = this.Assets.Suits[(int)this.card.Suit];
                // Ranks start at 1 while the array starts at 0, so an Ace uses Ranks[0]; Suits
                // uses the suit number directly.
                this.RankImage.sprite = this.Assets.Ranks[(int)this.card.Rank - 1];
            }
        }
    }
}
