/*
 * Exception with a fixed message for a card of rank None.
 */
#region

using System;

#endregion

namespace Solitaire.Game.Model
{
	public class CardRankException : Exception
	{
		public CardRankException() : base("Cards can't have rank 'None'!")
		{
		}
	}
}
