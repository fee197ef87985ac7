/*
 * Captures a Game as card IDs, rank bytes and command history so it can be saved with Unity's
 * serializer and rebuilt through Game's state constructor. That serializer skips jagged arrays and
 * interface-typed fields. So the callbacks copy TableauPiles and Commands into wrapped byte arrays
 * before serializing and rebuild them afterwards.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Solitaire.Game.Controller;
using Solitaire.Game.Model.Commands;
using Solitaire.Utilities;

namespace Solitaire.Game.Model
{
	[Serializable]
	public class SerializableGameState : SerializableBase<SerializableGameState>, ISerializationCallbackReceiver
	{
		public byte[]	Stock;
		public byte[]	Waste;
		public byte[][] TableauPiles;
		public IGameCommand[] Commands;
		public byte[] ShowIndices;
		public byte[] Foundation;
		public bool AllowStackFromFoundation;
		public float TimeElapsed;
		public int Score;

		public SerializableGameState(Game g, float timeElapsed)
		{
			Stock = new byte[g.StockAndWaste.StockCardsCount];
			Waste = new byte[g.StockAndWaste.WasteCardsCount];
			TableauPiles = new byte[g.TableauPiles.Length][];
			ShowIndices = new byte[g.TableauPiles.Length];
			Foundation = new byte[4];

			// GetAllCards lists stock then waste, so the first StockCardsCount entries belong to
			// the stock and the rest to the waste.
			List<Card> cards = g.StockAndWaste.GetAllCards();
			//Stock
			for (int i = 0; i < Stock.Length; i++)
			{
				Stock[i] = cards[i].GetID();
			}

			//Waste
			for (int i = 0; i < Waste.Length; i++)
			{
				Waste[i] = cards[Stock.Length + i].GetID();
			}

			//ShowIndices
			for (int i = 0; i < ShowIndices.Length; i++)
			{
				ShowIndices[i] = (byte)g.TableauPiles[i].ShowCardsIndex;
			}

			//TableauPiles
			for (int i = 0; i < TableauPiles.Length; i++)
			{
				TableauPiles[i] = new byte[g.TableauPiles[i].CardsCount];
				List<Card> c = g.TableauPiles[i].PeekCards(0);
				for (int j = 0; j < TableauPiles[i].Length; j++)
				{
					TableauPiles[i][j] = c[j].GetID();
				}
			}

			//Foundation
			for (int f = 0; f < 4; f++)
			{
				// Four suits are assumed here, matching the size of the default Foundation array.
				Foundation[f] = (byte)g.Foundation.GetCardRank((Suit)f);
			}


			AllowStackFromFoundation = g.AllowStackFromFoundation;

			TimeElapsed = timeElapsed;
			Commands = g.GetHistory();
			Score = g.Score;
		}

		[Serializable]
		private struct ByteArray
		{
			public byte[] Arr;
		}

		[SerializeField]
		private ByteArray[] tableauPiles;
		[SerializeField]
		private ByteArray[] commands;

		public void OnBeforeSerialize()
		{
			tableauPiles = new ByteArray[TableauPiles.Length];
			for (int i = 0; i < tableauPiles.Length; i++)
			{
				tableauPiles[i] = new ByteArray { Arr = TableauPiles[i] };
			}
			// One serializer is reused for every command. LastCommand is read right after each
			// dispatch call, while it holds that command's bytes.
			CommandSerializer s = new CommandSerializer();
			commands = new ByteArray[Commands.Length];
			for (int i = 0; i < Commands.Length; i++)
			{
				Commands[i].DoubleDispatch(s, CommandStatus.Executed);
				commands[i] = new ByteArray { Arr = s.LastCommand };
			}

		}

		public void OnAfterDeserialize()
		{
			// Fields missing from the stored data come back null. They are replaced with empty
			// arrays so the rebuilding loops below run zero times instead of failing.
			if (tableauPiles == null)
			{
				tableauPiles = new ByteArray[0];
			}
			if (commands == null)
			{
				commands = new ByteArray[0];
			}
			if (Stock == null)
			{
				Stock = new byte[0];
			}
			if (Waste == null)
			{
				Waste = new byte[0];
			}

			// The public arrays are reallocated when their length differs from the wrapped data,
			// then refilled from it.
			if (TableauPiles == null || tableauPiles.Length != TableauPiles.Length)
			{
				TableauPiles = new byte[tableauPiles.Length][];
			}
			for (int i = 0; i < tableauPiles.Length; i++)
			{
				TableauPiles[i] = tableauPiles[i].Arr;
			}

			if (Commands == null || Commands.Length != commands.Length)
			{
				Commands = new IGameCommand[commands.Length];
			}
			CommandSerializer s = new CommandSerializer();
			for (int i = 0; i < Commands.Length; i++)
			{
				Commands[i] = s.CommandFromBytes(commands[i].Arr);
			}
		}
	}
}
