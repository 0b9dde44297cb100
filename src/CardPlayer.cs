/*
 * Base for a card game player: ClearPlayer sends every card still in Hand back to its deck with
 * Card.Remove, empties the list, then calls SpecialClear, an empty hook subclasses can override.
 */
using System.Collections.Generic;

namespace Card_Games
{
    public abstract class CardPlayer
    {
        public string      Name;
        public string      Uid;
        public bool        IsPlaying = true;
        public List<Card> Hand;

        public void ClearPlayer()
        {
            for (var i = 0; i < Hand.Count; i++)
            {
                if (Hand[i] == null)
                    continue;
                Hand[i].Remove();
                Hand[i] = null;
            }

            Hand.Clear();

            SpecialClear();
        }

        protected virtual void SpecialClear()
        {
        }
    }
}
