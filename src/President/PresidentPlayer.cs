/*
 * Holds a President player's rank and the rank earned for the next round.
 */
using System.Collections.Generic;

namespace Card_Games.President
{
  public class PresidentPlayer : CardPlayer
  {
    public PRank Rank, NextRank;

    public PresidentPlayer(string name, string uid, PRank rank)
    {
      Name = name;
      Uid = uid;
      Hand = new List<Card>();
      Rank = rank;
    }
  }
}
