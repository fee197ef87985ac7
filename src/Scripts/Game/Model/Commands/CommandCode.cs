/*
 * Byte codes, starting at 1, for seven kinds of game move.
 */
namespace Solitaire.Game.Model.Commands
{
    public enum CommandCode : byte
    {
        MAGIC = 1,
        FOUNDATION_FROM_TABLEAU = 2,
        FOUNDATION_FROM_WASTE = 3,
        MOVE_CARD_STACK = 4,
        NEXT_STOCK = 5,
        STACK_FROM_WASTE = 6,
        STACK_FROM_FOUNDATION = 7
    }
}
