/*
 * Holds two shared readonly score values, a gain of 1 and a loss of 1.
 */
namespace Solitaire.Game.Model
{
	public static class ScorePoints
	{
		public static readonly int FoundationPoints = 1;
		public static readonly int FoundationPenalty = -1;
	}
}
