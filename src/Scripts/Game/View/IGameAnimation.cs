/*
 * Contract for an animation that plays itself on a given GameView.
 */
namespace Solitaire.Game.View
{
    public interface IGameAnimation
    {
        void Play(GameView gameView);
    }
}
