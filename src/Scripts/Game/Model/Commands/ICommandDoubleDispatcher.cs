/*
 * Each command class has its own ProcessCommand overload, which also receives the command's
 * status. An implementer therefore handles every kind of move in a separate method, chosen by the
 * command's static type.
 */
namespace Solitaire.Game.Model.Commands
{
    public interface ICommandDoubleDispatcher
    {
        void ProcessCommand(MagicCommand command, CommandStatus status);

        void ProcessCommand(FoundationFromTableauCommand command, CommandStatus status);

        void ProcessCommand(FoundationFromWasteCommand command, CommandStatus status);

        void ProcessCommand(MoveCardStackCommand command, CommandStatus status);

        void ProcessCommand(NextStockCommand command, CommandStatus status);

        void ProcessCommand(StackFromWasteCommand command, CommandStatus status);

        void ProcessCommand(StackFromFoundationCommand command, CommandStatus status);
    }
}
