/*
 * Seven player ranks for the President game, declared from President down to Scum.
 */
namespace Card_Games.President
{
    public enum PRank
    {
        President, VicePres, Minister, Neutral, HigherScum, HighScum, Scum
    }
}
