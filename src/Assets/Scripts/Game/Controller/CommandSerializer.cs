/*
 * Turns game commands into compact byte arrays and back. Each command's dispatch lands on the
 * matching ProcessCommand overload, which writes the command code in byte 0 followed by its
 * fields, one byte each, into LastCommand. CommandFromBytes reads the same layout back into a new
 * command.
 */
namespace Solitaire.Game.Controller
{
    using Solitaire.Game.Model;
    using Solitaire.Game.Model.Commands;

    public class CommandSerializer : ICommandDoubleDispatcher
    {
        /// <summary>
        /// Every ProcessCommand call overwrites this, so it must be read after dispatching one
        /// command and before the next.
        /// </summary>
        public byte[] LastCommand { get; private set; }

        public void ProcessCommand(MagicCommand command, CommandStatus status)
        {
            // MAGIC and NEXT_STOCK carry no fields, so the code byte alone is the whole message;
            // no overload encodes the status.
            LastCommand = new byte[]{(byte)CommandCode.MAGIC};
        }

        public void ProcessCommand(FoundationFromTableauCommand command, CommandStatus status)
        {
            LastCommand = new byte[]{(byte)CommandCode.FOUNDATION_FROM_TABLEAU, (byte)command.Tableau, (byte)command.Suit, (byte)(command.ChangeShowIndex ? 1 : 0)};
        }

        public void ProcessCommand(FoundationFromWasteCommand command, CommandStatus status)
        {
            LastCommand = new byte[]{(byte)CommandCode.FOUNDATION_FROM_WASTE, (byte)command.Suit};
        }

        public void ProcessCommand(MoveCardStackCommand command, CommandStatus status)
        {
            // Each field is cast to a byte, so values must fit in 0 to 255; a move from tableau 2
            // to 5, index 3 to 7, with the flag set becomes [MOVE_CARD_STACK, 2, 5, 3, 7, 1].
            LastCommand = new byte[]{(byte)CommandCode.MOVE_CARD_STACK, (byte)command.FromTableau, (byte)command.ToTableau, (byte)command.FromIndex, (byte)command.ToIndex, (byte)(command.ChangeShowIndex ? 1 : 0)};
        }

        public void ProcessCommand(NextStockCommand command, CommandStatus status)
        {
            LastCommand = new byte[]{(byte)CommandCode.NEXT_STOCK};
        }

        public void ProcessCommand(StackFromWasteCommand command, CommandStatus status)
        {
            LastCommand = new byte[]{(byte)CommandCode.STACK_FROM_WASTE, (byte)command.Tableau};
        }

        public void ProcessCommand(StackFromFoundationCommand command, CommandStatus status)
        {
            LastCommand = new byte[]{(byte)CommandCode.STACK_FROM_FOUNDATION, (byte)command.Suit, (byte)command.Tableau};
        }

        public IGameCommand CommandFromBytes(byte[] bytes)
        {
            // Empty, too short and unknown inputs all yield null instead of throwing, and bytes
            // past the expected length are ignored.
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            switch ((CommandCode)bytes[0])
            {
                case CommandCode.FOUNDATION_FROM_TABLEAU:
                    if (bytes.Length < 4) return null;
                    // Only a byte of exactly 1 reads back as true, matching the 1 or 0 the encoder
                    // writes; the command is built with false as its second argument whatever it
                    // was created with.
                    return new FoundationFromTableauCommand(bytes[1], false) { Suit = (Suit)bytes[2], ChangeShowIndex = bytes[3] == 1 };
                case CommandCode.FOUNDATION_FROM_WASTE:
                    if (bytes.Length < 2) return null;
                    return new FoundationFromWasteCommand(false) { Suit = (Suit)bytes[1] };
                case CommandCode.MAGIC:
                    return new MagicCommand();
                case CommandCode.MOVE_CARD_STACK:
                    if (bytes.Length < 6) return null;
                    // Bytes 1 to 4 go to the constructor in the order the encoder wrote them.
                    return new MoveCardStackCommand(bytes[1], bytes[2], bytes[3], bytes[4]) { ChangeShowIndex = bytes[5] == 1 };
                case CommandCode.NEXT_STOCK:
                    return new NextStockCommand();
                case CommandCode.STACK_FROM_FOUNDATION:
                    if (bytes.Length < 3) return null;
                    return new StackFromFoundationCommand((Suit)bytes[1], bytes[2]);
                case CommandCode.STACK_FROM_WASTE:
                    if (bytes.Length < 2) return null;
                    return new StackFromWasteCommand(bytes[1]);
                default:
                    return null;
            }
        }
    }
}
