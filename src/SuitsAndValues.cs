/*
 * Card suits and values. Values count up from Two at 0 to Ace at 12, with Joker at 13.
 */
namespace Card_Games
{
    public enum ESuit
    {
        Hearts = 0, Diamonds = 1, Spades = 2, Clubs = 3, Jokers = 4
    }

    public enum EValue
    {
        Two = 0, Three = 1, Four = 2, Five = 3, Six = 4, Seven = 5, Eight = 6,
        Nine = 7, Ten = 8, Jack = 9, Queen = 10, King = 11, Ace = 12, Joker = 13
    }
}
