/*
 * Holds one poker seat. Tokens is the live stack, TurnTokens the stack at the start of the hand or
 * after the last payout, and Paid what was bet this round.
 */
using System.Collections.Generic;

namespace Card_Games.Poker
{
    public class PokerPlayer : CardPlayer
    {
        public int Tokens;
        public int TurnTokens;
        
        public int Paid;
        
        public PokerPlayer(string name, string uid, int tokens)
        {
            Name = name; Uid = uid;
            
            Hand = new List<Card>();
            Tokens = tokens;
        }

        protected override void SpecialClear()
        {
            Paid = 0;
        }
    }
}
