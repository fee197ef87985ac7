/*
 * A card identified by suit and rank, with the alternating-colour stacking rule, a one-byte id
 * covering all 52 cards, and equality by value.
 */
namespace Solitaire.Game.Model
{
    public class Card
    {
        public Card(Suit suit, Rank rank)
        {
            this.Suit = suit;
            this.Rank = rank;
        }

        public Suit Suit { get; private set; }

        public Rank Rank { get; private set; }

        private bool IsRed
        {
            get { return this.Suit == Suit.Diamonds || this.Suit == Suit.Hearts; }
        }

        public bool CanStack(Card other)
        {
            // True only when other is exactly one rank lower and of the other colour, e.g. a red
            // Six on a black Seven; a null other gives false.
            return !ReferenceEquals(other, null) && other.IsRed != this.IsRed && other.Rank == this.Rank - 1;
        }

        public byte GetID()
        {
            // Suit times 13 plus rank minus one: Ace of Clubs is 0*13+1-1 = 0, King of Spades is
            // 3*13+13-1 = 51; FromID reverses this.
            return (byte)((byte)this.Suit * 13 + (byte)this.Rank - 1);
        }

        public static Card FromID(byte id)
        {
            return new Card((Suit)(id / 13), (Rank)(id % 13 + 1));
        }

        public override bool Equals(object obj)
        {
            Card other = obj as Card;
            return !ReferenceEquals(other, null) && other.Suit == this.Suit && other.Rank == this.Rank;
        }

        public override int GetHashCode()
        {
            // Rank never exceeds 13, so suit*16+rank is different for each of the 52 cards.
            return (int)this.Suit * 16 + (int)this.Rank;
        }

        public static bool operator ==(Card a, Card b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Card a, Card b)
        {
            return !(a == b);
        }

        public static bool operator <(Card a, Card b)
        {
            // Compares rank only, so cards of equal rank and different suits are neither less nor
            // greater.
            return a.Rank < b.Rank;
        }

        public static bool operator >(Card a, Card b)
        {
            return a.Rank > b.Rank;
        }

        public override string ToString()
        {
            return string.Format("{0} of {1}", this.Rank, this.Suit);
        }
    }
}
