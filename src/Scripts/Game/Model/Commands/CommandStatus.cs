/*
 * Outcome passed along with each dispatched command: executed, reverted or canceled.
 */
namespace Solitaire.Game.Model.Commands
{
    public enum CommandStatus
    {
        Executed, Reverted, Canceled
    }
}
