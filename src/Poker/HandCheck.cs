using System;
using System.Collections.Generic;
using System.Linq;

namespace Card_Games.Poker
{
    public static class HandCheck
    {
        /// <summary>From the weakest hand to the strongest, after Unknown.</summary>
        public enum HandCode
        {
            Unknown, Nothing, Pair, DoublePair, Triple, Straight, Flush, Full, Square, StraightFlush
        }

        /// <summary>
        /// Takes the best five of each playing player's cards and the five river cards. Returns the indices of
        /// the winners, several on a true tie, and adds one HandCode per index of players to bestHands: Unknown
        /// for an empty seat or a player who folded.
        /// </summary>
        public static List<int> CheckWinner(List<CardPlayer> players, Card[] river, List<HandCode> bestHands)
        {
            List<int> winners = new List<int>();
            long best = -1;

            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] == null || !players[i].IsPlaying)
                {
                    bestHands.Add(HandCode.Unknown);
                    continue;
                }

                List<Card> cards = players[i].Hand.Concat(river).ToList();
                long score = -1;

                // Every five of the cards: a and b are the two left out.
                for (int a = 0; a < cards.Count; a++)
                {
                    for (int b = a + 1; b < cards.Count; b++)
                    {
                        score = Math.Max(score, Score(cards.Where((x, n) => n != a && n != b).ToList()));
                    }
                }

                bestHands.Add((HandCode) (score >> 20));

                if (score > best)
                {
                    best = score;
                    winners.Clear();
                }

                if (score == best)
                {
                    winners.Add(i);
                }
            }

            return winners;
        }

        /// <summary>
        /// The code, then the five values in the order they count, four bits each: the largest group first,
        /// higher values first within the same size, and the Ace last in a straight from Ace to Five.
        /// </summary>
        private static long Score(List<Card> hand)
        {
            hand.Sort();

            List<IGrouping<EValue, Card>> groups = hand.GroupBy(x => x.Value).OrderByDescending(x => x.Count()).ToList();
            List<Card> cards = groups.SelectMany(x => x).ToList();

            bool flush = hand.All(x => x.Suit == hand[0].Suit);
            bool wheel = groups.Count == 5 && cards[0].Value == EValue.Ace && cards[1].Value == EValue.Five;
            bool straight = groups.Count == 5 && (wheel || cards[0].Value - cards[4].Value == 4);

            if (wheel)
            {
                cards.Add(cards[0]);
                cards.RemoveAt(0);
            }

            HandCode code = straight && flush ? HandCode.StraightFlush
                : groups[0].Count() == 4 ? HandCode.Square
                : groups[0].Count() == 3 && groups[1].Count() == 2 ? HandCode.Full
                : flush ? HandCode.Flush
                : straight ? HandCode.Straight
                : groups[0].Count() == 3 ? HandCode.Triple
                : groups[1].Count() == 2 ? HandCode.DoublePair
                : groups[0].Count() == 2 ? HandCode.Pair
                : HandCode.Nothing;

            long score = (long) code;

            foreach (Card it in cards)
            {
                score = score * 16 + (int) it.Value;
            }

            return score;
        }
    }
}
