/*
 * Runs one President table on each client over Photon: seating, dealing, the rank-based card
 * exchange, trick play, finishing ranks, and players joining or leaving mid-game. A round goes
 * from SpecialInit to NewGameSpecial, then dealing through DistributeHandsSpecial, then
 * InitBoardSpecial, then NextTurn. NextTurn runs the exchange, each turn and each trick reset
 * until End commits the ranks. Turn state lives in Order (seat indices in play order) and
 * CurrentTurn (an index into Order), and each play is broadcast to all clients through the
 * PlayerAction RPC. A _remainingPlayers of zero or less is the signal, shared by
 * PlayerActionSpecial and NextTurn, that the current trick is over.
 */
#pragma warning disable 414
#pragma warning disable 109

using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Card_Games.President
{
  public class PresidentHandler : BasicCardGen
  {
    [SerializeField] private InteractiveCardCanvas _cardCanvas;

    /// <summary>
    /// Deck stack images; ResetBoard turns on one for each quarter of a full deck gathered back
    /// from the middle.
    /// </summary>
    [SerializeField] private GameObject[] _deckCards;

    /// <summary>
    /// _displayNb gives each card sent to the middle a rising order value. _nbWinners counts
    /// finishers ranked from the top and is the next position passed to GetRank.
    /// </summary>
    private int _nbInDeck, _displayNb, _nbWinners;
    private bool _firstFinish;
    private readonly List<Card> _middle = new List<Card>();

    /// <summary>
    /// Trick state: _nbPlayCards is fixed by the first play of a trick, _value is the value in
    /// force, _inARow counts consecutive plays of that value, and _skip marks that the next player
    /// was skipped by a matching play.
    /// </summary>
    private int _nbPlayCards;
    private EValue _value;
    private bool _skip;
    private int _inARow;

    private int _remainingPlayers;
    private bool _ascending = true;
    /// <summary>
    /// Order index of the last player who put cards down; NextTurn starts the next trick with them.
    /// </summary>
    private int _lastPlayer;

    /// <summary>
    /// _cardGiving makes the next NextTurn run the exchange first. _count is the number of clients
    /// that have not yet confirmed their exchange.
    /// </summary>
    private bool _cardGiving;
    private int _count;

    /// <summary>
    /// _reversed is set once DistributeHandsSpecial has reversed Order, and it is sent to joiners
    /// so WaitForInit walks the seat ring backwards.
    /// </summary>
    private bool _doublePack, _dealingSecond, _moreRanks, _reversed;

    /// <summary>
    /// Set on the master once WaitForInit has seated a joiner; WaitForNewPlayer waits for it before
    /// sending the roster.
    /// </summary>
    private bool _newPlayerBlock;

    /// <summary>
    /// Seat indices in the order they sit around the table, as laid out by GetPos: bottom-left 0,
    /// left 5, top-left 3, top-centre 7, top-right 1, right 4, bottom-right 2, bottom-centre 6.
    /// </summary>
    private readonly List<int> _maxOrder = new List<int> {0, 5, 3, 7, 1, 4, 2, 6};
    /// <summary>
    /// Row 0 is for one pack and row 1 for two packs; the column is the number of cards per play
    /// minus one. When _inARow reaches the entry, the trick ends. With one pack, singles end after
    /// four in a row and pairs after two. A -1 never matches, because _inARow is at least 1 when it
    /// is compared.
    /// </summary>
    private readonly int[,] _squareTable =
      {
        {4, 2, 2, -1, -1, -1},
        {6, 3, 2, 2, 2, 2}
      };

    /// <summary>
    /// x and y are the offsets of the corner and centre seats; z is the side offset of seats 4 and
    /// 5.
    /// </summary>
    private readonly Vector3 _positions = new Vector3(90, 85, 175);

    protected override void SpecialInit(string[] uidList, string[] nameList)
    {
      Jokers = true;
      // Card slots per seat, also used by GetPos and GetRot to recover the seat from a flat index.
      // With 4 players, 54 / 4 + 1 = 14.
      HandSize = 54 / uidList.Length + 1;
      _dealingSecond = _doublePack;

      foreach (var i in _deckCards)
      {
        i.SetActive(true);
      }

      _cardGiving = false;
      _reversed = false;

      var newPlayers = new List<CardPlayer>();
      for (var i = 0; i < uidList.Length; i++)
      {
        newPlayers.Add(new PresidentPlayer(nameList[i], uidList[i], PRank.Neutral));
      }

      // With fewer than two players, Players is left untouched and the rest of the setup is
      // skipped.
      if (newPlayers.Count < 2)
      {
        return;
      }
      // Each pass moves a random remaining player into the next seat, so the seats are shuffled.
      while (newPlayers.Count != 0)
      {
        var player = UnityEngine.Random.Range(0, newPlayers.Count);
        Players.Add(newPlayers[player]);
        newPlayers.RemoveAt(player);
      }
      // After the seats are drawn: a card going back to the deck draws its sound from Random, and a table
      // that joined during the round has no middle.
      foreach (var i in _middle)
      {
        if (i != null)
        {
          i.Remove();
        }
      }
      _middle.Clear();

      foreach (var i in PlayerInfos)
      {
        i.ResetInfo();
      }
      for (var i = 0; i < Players.Count; i++)
      {
        PlayerInfos[i].Init(Players[i].Name, PRank.Neutral, i);
      }
    }
    protected override void CheckJoin()
    {
      NewGame();
    }

    protected override void NewGameSpecial()
    {
      for (var i = 0; i < Players.Count; i++)
      {
        if (Players[i] != null)
        {
          Players[i].ClearPlayer();
          Players[i].IsPlaying = true;
          ((PresidentInfo) PlayerInfos[i]).ToggleWinner(false, PRank.Neutral.ToString());
          ((PresidentPlayer) Players[i]).NextRank = PRank.Neutral;
        }
      }
      // Every client must confirm its exchange once, through UpdateCountRpc, before ExchangeCards
      // sends any cards.
      _count = Players.Count;

      _dealingSecond = _doublePack;
      _cardCanvas.Reset();

      _remainingPlayers = Players.Count;

      DistributeSpeed = _doublePack ? 0.1f : 0.15f;

      _nbInDeck = 0;
      foreach (var i in _middle)
      {
        if (i != null)
        {
          i.Remove();
        }
      }
      _middle.Clear();
    }
    protected override void InitBoardSpecial()
    {
      if (NewPlayer)
      {
        PhotonView.RPC("AskInfo", RpcTarget.MasterClient);
        return;
      }
      ResetBoard();
      _ascending = true;
      _firstFinish = false;
      _nbWinners = 0;

      // Set one before the first slot, so the increment in NextTurn lands on Order index 0.
      CurrentTurn = Order.Count - 1;
      _displayNb = 0;
      for (var i = 0; i < Players.Count; i++)
      {
        ((PresidentInfo) PlayerInfos[i]).UpdateRank(((PresidentPlayer) Players[i]).Rank);
      }

      // With no Scum, as in a first game, there are no ranks to exchange, so play starts from the
      // dealt order.
      if (Players.FindIndex(x => ((PresidentPlayer) x).Rank == PRank.Scum) == -1)
      {
        return;
      }
      // Rotates Order until the Scum is at index 0, so the Scum leads the first trick after the
      // exchange.
      while (((PresidentPlayer) Players[Order[0]]).Rank != PRank.Scum)
      {
        Order.Add(Order[0]);
        Order.RemoveAt(0);
      }

      _cardGiving = true;
    }

    private void ResetBoard()
    {
      // The middle's cards join the deck count before the stacks are shown. With one pack, quarter
      // is 13, so 30 gathered cards light stacks 0 to 2 (30 > 26 but not > 39).
      _nbInDeck += _middle.Count;
      var quarter = 54 * (_dealingSecond ? 2 : 1) / 4;
      if (_nbInDeck > 0)
      {
        _deckCards[0].SetActive(true);
      }
      if (_nbInDeck > quarter)
      {
        _deckCards[1].SetActive(true);
      }
      if (_nbInDeck > 2 * quarter)
      {
        _deckCards[2].SetActive(true);
      }
      if (_nbInDeck > 3 * quarter)
      {
        _deckCards[3].SetActive(true);
      }
      foreach (var i in _middle)
      {
        i.Remove();
      }
      _middle.Clear();

      _value = EValue.Three;
      _nbPlayCards = 0;
      _skip = false;
      _inARow = 0;

      _remainingPlayers = 0;
      // Pointing at the current turn means that, if everyone passes, the trick's leader starts the
      // next trick again.
      _lastPlayer = CurrentTurn;
      foreach (var i in Players)
      {
        if (i.IsPlaying)
        {
          _remainingPlayers++;
        }
      }
    }

    protected override List<int> GetMaxOrder()
    {
      return _maxOrder;
    }

    protected override void DistributeCardSpecial(Card card, int index)
    {
      Players[index].Hand.Add(card);
      ((PresidentInfo) PlayerInfos[index]).UpdateCards(Players[index].Hand.Count);
      if (PhotonNetwork.LocalPlayer.UserId == Players[index].Uid)
      {
        StartCoroutine(_cardCanvas.AddCard(card.GetSprite(), (int) card.Value, card.Uid));
      }
    }

    protected override bool DistributeHandsSpecial()
    {
      // First pass of a two-pack deal: the master broadcasts a tick-based seed for the second
      // pack, and the flag is cleared so the next pass finishes the deal.
      if (_dealingSecond)
      {
        _dealingSecond = false;
        if (PhotonNetwork.IsMasterClient)
        {
          PhotonView.RPC("NewCards", RpcTarget.AllViaServer, (int) DateTime.Now.Ticks);
        }
        return true;
      }
      foreach (var i in _deckCards)
      {
        i.SetActive(false);
      }
      // Restores the flag for the next deal; during play it therefore equals _doublePack, which
      // PlayerActionSpecial relies on to pick the set size and the _squareTable row.
      _dealingSecond = _doublePack;

      if (Players.FindIndex(x => ((PresidentPlayer) x).Rank == PRank.Scum) == -1)
      {
        return false;
      }

      // Finds the first seats holding the Queen of Clubs and the Queen of Spades. Queen order is
      // only set up when a Scum exists.
      var queen = Players.FindIndex(
        x => x.Hand.FindIndex(y => y.Suit == ESuit.Clubs && y.Value == EValue.Queen) != -1);
      var queenSpade = Players.FindIndex(
        x => x.Hand.FindIndex(y => y.Suit == ESuit.Spades && y.Value == EValue.Queen) != -1);

      var who = Order.FindIndex(x => Players[x].Uid == Players[queen].Uid);
      var count = 0;
      while (Players[Order[(who + count) % Players.Count]].Uid != Players[queenSpade].Uid)
      {
        count++;
      }

      // Counts seats from the clubs holder to the spades holder. If that is more than half the
      // table, Order is reversed. Example: Order 0,1,2,3 with clubs at 0 and spades at 3 gives
      // count 3 > 2, so Order becomes 3,2,1,0 and then rotates to 0,3,2,1.
      if (count > Players.Count / 2)
      {
        Order.Reverse();
        _reversed = true;
      }

      while (Players[Order[0]].Uid != Players[queen].Uid)
      {
        Order.Add(Order[0]);
        Order.RemoveAt(0);
      }

      return false;
    }

    protected override IEnumerator NextTurn()
    {
      if (NewPlayer)
      {
        yield break;
      }

      if (_cardGiving)
      {
        yield return StartCoroutine(ExchangeCards());
        _cardGiving = false;
      }

      // The trick is over. The next trick starts with the last player to play: the turn is set one
      // before that player and then incremented. For example, _lastPlayer 2 with 4 seats gives (2
      // + 3) % 4 = 1, then 2.
      if (_remainingPlayers <= 0)
      {
        CurrentTurn = _lastPlayer;
        CurrentTurn = (CurrentTurn + Order.Count - 1) % Order.Count;
        foreach (var i in Players)
        {
          // Everyone still holding cards re-enters for the new trick, and ResetBoard counts them.
          i.IsPlaying = i.Hand.Count != 0;
        }
        ResetBoard();

        // With one or no active players left the round ends, and the last holder gets the next
        // finishing rank.
        if (_remainingPlayers <= 1)
        {
          ((PresidentPlayer) Players.Find(x => x.IsPlaying)).NextRank = GetRank(_nbWinners);
          End();
          yield break;
        }
      }

      CurrentTurn = (CurrentTurn + 1) % Order.Count;
      if (Players[Order[CurrentTurn]].IsPlaying)
      {
        PlayerInfos[Order[CurrentTurn]].ToggleTurnBorder(true);
        if (Players[Order[CurrentTurn]].Uid == PhotonNetwork.LocalPlayer.UserId)
        {
          EnableTurn();
        }
      }
      else
      {
        // Seats that are out of the trick are passed over by starting a fresh NextTurn.
        StartCoroutine(NextTurn());
      }
    }

    private IEnumerator ExchangeCards()
    {
      var localRank = ((PresidentPlayer) Players.Find(x => x.Uid == PhotonNetwork.LocalPlayer.UserId)).Rank;
      // When GiveCards returns true, this client confirms at once; otherwise it confirms later
      // through OnClick_GiveCards.
      if (_cardCanvas.GiveCards(localRank, _moreRanks))
      {
        PhotonView.RPC("UpdateCountRpc", RpcTarget.AllViaServer);
      }
      while (_count > 0)
      {
        yield return new WaitForFixedUpdate();
      }
      // Each client broadcasts its chosen cards tagged with its own rank, and GiveCardsRpc moves
      // them between hands.
      PhotonView.RPC("GiveCardsRpc", RpcTarget.AllViaServer, _cardCanvas.PlayCards().ToArray(), (int) localRank);
      _cardCanvas.Sleep();

      yield return new WaitForSeconds(1.5f);
    }

    public void OnClick_GiveCards()
    {
      PhotonView.RPC("UpdateCountRpc", RpcTarget.AllViaServer);
    }

    [PunRPC]
    public void UpdateCountRpc()
    {
      _count--;
    }

    [PunRPC]
    public void GiveCardsRpc(int[] cards, int rank)
    {
      // The giver is the player holding this rank. The receiver holds the rank whose numeric value
      // is Scum's minus the giver's.
      var firstInd = Players.FindIndex(x => (int) ((PresidentPlayer) x).Rank == rank);
      var otherInd = Players.FindIndex(x => (int) ((PresidentPlayer) x).Rank == (int) PRank.Scum - rank);
      var receiving = Players[otherInd].Uid == PhotonNetwork.LocalPlayer.UserId;

      foreach (var i in cards)
      {
        var pos = Players[firstInd].Hand.FindIndex(x => x.Uid == i);
        var card = Players[firstInd].Hand[pos];
        Players[firstInd].Hand.Remove(card);
        Players[otherInd].Hand.Add(card);

        if (receiving)
        {
          StartCoroutine(_cardCanvas.AddCard(card.GetSprite(), (int) card.Value, card.Uid));
        }
        // The card is moved to the receiver's seat by passing the first slot of that seat.
        card.Move(GetPos(otherInd * HandSize), GetRot(otherInd * HandSize), Vector2.zero, false);
      }
    }

    protected override Vector2 GetPos(int index)
    {
      // The seat is index / HandSize; for example, with HandSize 14, index 30 is seat 2, at the
      // bottom-right (90, -85).
      switch (index / HandSize)
      {
        case 0:
        case 2:
        case 6:
          var x0 = index / HandSize == 0 ? -1 : index / HandSize == 2 ? 1 : 0;
          return new Vector2(x0 * _positions.x, -_positions.y);
        case 1:
        case 3:
        case 7:
          var x1 = index / HandSize == 3 ? -1 : index / HandSize == 1 ? 1 : 0;
          return new Vector2(x1 * _positions.x, _positions.y);
        case 4:
        case 5:
          return new Vector2((index / HandSize == 4 ? 1 : -1) * _positions.z, index / HandSize == 4 ? 1 : -1);
        default:
          return Vector2.zero;
      }
    }
    protected override int GetRot(int index)
    {
      switch (index / HandSize)
      {
        case 0:
        case 2:
        case 6:
          return 0;
        case 1:
        case 3:
        case 7:
          return 180;
        case 4:
          return 90;
        case 5:
          return 270;
        default:
          return 0;
      }
    }

    protected override void PlayerActionSpecial(params object[] args)
    {
      // A pass clears a pending skip without removing the player; any other pass takes the player
      // out of this trick.
      if ((bool) args[0])
      {
        if (_skip)
        {
          _skip = false;
        }
        else
        {
          Players[Order[CurrentTurn]].IsPlaying = false;
          _remainingPlayers--;
        }
        return;
      }
      _lastPlayer = CurrentTurn;

      //Store card info once so we don't need to keep searching for it
      var hand = Players[Order[CurrentTurn]].Hand;
      var ids = (int[]) args[1];

      // The first play sets the trick's card count, and later plays move that many of the sent
      // ids.
      if (_nbPlayCards == 0)
      {
        _nbPlayCards = ids.Length;
      }
      // Ends as the last non-joker value played, or stays Joker if only jokers were played.
      var nextValue = EValue.Joker;
      for (var i = 0; i < _nbPlayCards; i++)
      {
        var pos = hand.FindIndex(x => x.Uid == ids[i]);
        var card = hand[pos];
        Players[Order[CurrentTurn]].Hand.Remove(card);
        _middle.Add(card);
        card.SetOrder(_displayNb++);
        card.Move(new Vector2(UnityEngine.Random.Range(-7.5f, 7.5f), UnityEngine.Random.Range(-7.5f, 7.5f)),
                  (int) card.transform.eulerAngles.z + UnityEngine.Random.Range(-15, 15), _deckCards[1].transform.position, true);
        if (card.Value != EValue.Joker)
        {
          nextValue = card.Value;
        }
      }
      ((PresidentInfo) PlayerInfos[Order[CurrentTurn]]).UpdateCards(Players[Order[CurrentTurn]].Hand.Count);

      // An empty hand earns a finishing rank. The first finisher, or a finish that leaves at most
      // one holder, ends the trick at once.
      if (Players[Order[CurrentTurn]].Hand.Count == 0)
      {
        AssignNextRank(nextValue);
        Players[Order[CurrentTurn]].IsPlaying = false;
        if (!_firstFinish || IsLastPlayer())
        {
          _firstFinish = true;
          _remainingPlayers = 0;
          return;
        }
        _remainingPlayers--;
      }

      // A joker play that is not answering a skip, or a Two, the neutral card, ends the trick.
      if ((nextValue == EValue.Joker && !_skip) || nextValue == EValue.Two)
      {
        _remainingPlayers = 0;
        return;
      }
      _skip = false;

      //Playing a full set reverses the order of values
      if (_nbPlayCards == (_dealingSecond ? 6 : 4))
      {
        _ascending = !_ascending;
      }

      // A matching value or a joker-only play extends the run. A second match in a row sets _skip
      // for the next player, unless the run has reached the _squareTable length, which ends the
      // trick.
      if (_value == nextValue || nextValue == EValue.Joker)
      {
        _inARow++;
        if (_nbPlayCards <= 6 && _inARow == _squareTable[_dealingSecond ? 1 : 0, _nbPlayCards - 1])
        {
          _remainingPlayers = 0;
          return;
        }
        _skip = _inARow != 1;
      }
      else
      {
        _inARow = 1;
        _value = nextValue;
      }
    }
    /// <summary>
    /// True when at most one player still holds cards.
    /// </summary>
    private bool IsLastPlayer()
    {
      var firstFound = false;
      foreach (var i in Players)
      {
        if (i.Hand.Count != 0)
        {
          if (firstFound)
          {
            return false;
          }
          firstFound = true;
        }
      }
      return true;
    }
    /// <summary>
    /// pos is an index into Order; when it is omitted, the current turn is used.
    /// </summary>
    private void AssignNextRank(EValue val, int pos = -1)
    {
      if (pos == -1)
      {
        pos = CurrentTurn;
      }
      // Finishing on the lowest value (Two ascending, Three when reversed) sends the player to
      // Scum and pushes the earlier low finishers one rank up.
      if (val == (_ascending ? EValue.Two : EValue.Three))
      {
        var oldScum = Players.FindIndex(x => ((PresidentPlayer) x).NextRank == PRank.Scum);
        ((PresidentPlayer) Players[Order[pos]]).NextRank = PRank.Scum;
        if (oldScum == -1)
        {
          return;
        }
        var oldHighScum = Players.FindIndex(x => ((PresidentPlayer) x).NextRank == PRank.HighScum);
        ((PresidentPlayer) Players[oldScum]).NextRank = GetRank(Players.Count - 2);
        if (oldHighScum == -1)
        {
          return;
        }
        var oldHigherScum = Players.FindIndex(x => ((PresidentPlayer) x).NextRank == PRank.HigherScum);
        ((PresidentPlayer) Players[oldHighScum]).NextRank = GetRank(Players.Count - 3);
        if (oldHigherScum == -1)
        {
          return;
        }
        ((PresidentPlayer) Players[oldHigherScum]).NextRank = GetRank(Players.Count - 4);
      }
      else
      {
        ((PresidentPlayer) Players[Order[pos]]).NextRank = GetRank(_nbWinners++);
      }
    }
    /// <summary>
    /// Shows each player's earned rank, then makes it their Rank for the next round's exchange and
    /// seating.
    /// </summary>
    private void End()
    {
      for (var i = 0; i < Players.Count; i++)
      {
        ((PresidentInfo) PlayerInfos[i]).ToggleWinner(true, ((PresidentPlayer) Players[i]).NextRank.ToString());
        ((PresidentPlayer) Players[i]).Rank = ((PresidentPlayer) Players[i]).NextRank;
        ((PresidentPlayer) Players[i]).NextRank = PRank.Neutral;
      }
      if (PhotonNetwork.IsMasterClient)
      {
        _cardCanvas.NewGame();
      }
    }
    /// <summary>
    /// Maps a finishing position to a rank. With 6 players and _moreRanks, positions 0 to 5 give
    /// President, VicePres, Minister, HigherScum, HighScum and Scum. With 3 players, position 1
    /// gives Neutral.
    /// </summary>
    private PRank GetRank(int pos)
    {
      var max = Players.Count;
      if (pos == 0)
      {
        return PRank.President;
      }
      if (pos == max - 1)
      {
        return PRank.Scum;
      }
      if (max > 3)
      {
        if (pos == 1)
        {
          return PRank.VicePres;
        }
        if (pos == max - 2)
        {
          return PRank.HighScum;
        }
        if (max > 5 && _moreRanks)
        {
          if (pos == 2)
          {
            return PRank.Minister;
          }
          if (pos == max - 3)
          {
            return PRank.HigherScum;
          }
        }
      }
      return PRank.Neutral;
    }

    protected override void ExecuteCommandSpecial(params object[] args)
    {
      switch ((string) args[0])
      {
        case "new":
          if (PhotonNetwork.IsMasterClient)
          {
            Start();
          }
          break;
        case "skip":
          _cardCanvas.Sleep();
          // A skip command plays a pass on this client only.
          PlayerAction(true, new int[0]);
          break;
        case "double":
          _doublePack = !_doublePack;
          break;
        case "more":
          _moreRanks = !_moreRanks;
          break;
      }
    }
    private void EnableTurn()
    {
      _cardCanvas.NextTurn(_nbPlayCards, _value, _skip, _ascending);
    }

    /// <summary>
    /// A pass sends no ids; otherwise the canvas's selected cards are sent to every client.
    /// </summary>
    public void OnClick_EndTurn(bool pass)
    {
      var ids = pass ? new List<int>() : _cardCanvas.PlayCards();
      _cardCanvas.Sleep();
      PhotonView.RPC("PlayerAction", RpcTarget.All, pass, ids.ToArray());
    }

    #region NewPlayer

    protected override void PlayerEnteredRoom(Player otherPlayer)
    {
      Debug.Log(otherPlayer.NickName);
      StartCoroutine(WaitForInit(otherPlayer));
    }
    /// <summary>
    /// Seats a player who joins mid-round, once NewPlayerWait clears. The joiner sits out the
    /// current round.
    /// </summary>
    private IEnumerator WaitForInit(Player otherPlayer)
    {
      while (NewPlayerWait)
      {
        yield return new WaitForFixedUpdate();
      }
      // Reuses the first slot freed by a leaver, so the other seat indices stay the same.
      var newPos = Players.FindIndex(x => x == null);
      if (newPos == -1)
      {
        Players.Add(new PresidentPlayer(otherPlayer.NickName, otherPlayer.UserId, PRank.Neutral));
        newPos = Players.Count - 1;
      }
      else
      {
        Players[newPos] = new PresidentPlayer(otherPlayer.NickName, otherPlayer.UserId, PRank.Neutral);
      }
      PlayerInfos[newPos].Init(Players[newPos].Name, PRank.Neutral, newPos);
      Players[newPos].IsPlaying = false;

      var current = Order[CurrentTurn];
      var i = 1;
      var ordInc = 0;
      // A copy: the ring itself stays in its order for the next Start.
      var maxOrder = new List<int>(_maxOrder);
      if (_reversed)
      {
        maxOrder.Reverse();
      }
      // Walks the seat ring from Order[0]'s seat and inserts the newcomer before the first Order
      // entry that comes after it on the ring. Example: with Order 0,3,1 and newcomer 5, ring seat
      // 5 comes before 3, so Order becomes 0,5,3,1.
      var pos = maxOrder.FindIndex(x => x == Order[ordInc]);
      ordInc++;
      while (i < maxOrder.Count && ordInc < Order.Count)
      {
        if (maxOrder[(pos + i) % maxOrder.Count] == Order[ordInc])
        {
          ordInc++;
        }
        else if (maxOrder[(pos + i) % maxOrder.Count] == newPos)
        {
          Order.Insert(ordInc, newPos);
          break;
        }
        i++;
      }
      // The walk used up every Order entry, so the newcomer goes last.
      if (ordInc == Order.Count)
      {
        Order.Add(newPos);
      }
      // The turn is re-pointed at the same seat, because the insertion may have shifted its index.
      CurrentTurn = Order.FindIndex(x => x == current);

      if (PhotonNetwork.IsMasterClient)
      {
        _newPlayerBlock = true;
      }
      // Once ranks exist, the newcomer is treated as finishing on the lowest value. Here ordInc is
      // the newcomer's index in Order, so they take Scum and the earlier low finishers move up.
      if (Players.FindIndex(x => ((PresidentPlayer) x).Rank == PRank.President || ((PresidentPlayer) x).NextRank == PRank.President) == -1)
      {
        yield break;
      }
      AssignNextRank(_ascending ? EValue.Two : EValue.Three, ordInc);
    }

    /// <summary>
    /// The joining client marks itself new and asks the master for the roster; SendPlayers and
    /// NewPlayerInit act only while this flag is set.
    /// </summary>
    protected override void JoinedRoom()
    {
      NewPlayer = true;
      PhotonView.RPC("AskPlayers", RpcTarget.MasterClient);
    }
    [PunRPC]
    public void AskPlayers()
    {
      if (!PhotonNetwork.IsMasterClient)
      {
        return;
      }
      StartCoroutine(WaitForNewPlayer());
    }
    /// <summary>
    /// Waits until the master's WaitForInit has seated the joiner, so the roster it sends already
    /// includes that player.
    /// </summary>
    private IEnumerator WaitForNewPlayer()
    {
      while (!_newPlayerBlock)
      {
        yield return new WaitForFixedUpdate();
      }
      _newPlayerBlock = false;

      var names = new string[Players.Count];
      var uids = new string[Players.Count];
      for (var i = 0; i < Players.Count; i++)
      {
        names[i] = Players[i].Name;
        uids[i] = Players[i].Uid;
      }
      PhotonView.RPC("SendPlayers", RpcTarget.Others, names, uids, _doublePack, _moreRanks, _reversed);
    }
    [PunRPC]
    public void SendPlayers(string[] names, string[] uid, bool doublePack, bool moreRanks, bool reversed)
    {
      if (!NewPlayer)
      {
        return;
      }
      for (var i = 0; i < uid.Length; i++)
      {
        Players.Add(new PresidentPlayer(names[i], uid[i], PRank.Neutral));
      }
      _doublePack = doublePack;
      _moreRanks = moreRanks;
      _dealingSecond = _doublePack;
      _reversed = reversed;
      for (var i = 0; i < Players.Count; i++)
      {
        PlayerInfos[i].Init(Players[i].Name, PRank.Neutral, i);
      }
    }
    [PunRPC]
    public void AskInfo()
    {
      var ranks = new int[Players.Count];
      var order = new int[Order.Count];
      for (var i = 0; i < Players.Count; i++)
      {
        ranks[i] = (int) ((PresidentPlayer) Players[i]).Rank;
        order[i] = Order[i];
      }
      PhotonView.RPC("NewPlayerInit", RpcTarget.Others, ranks, order);
    }
    [PunRPC]
    public void NewPlayerInit(int[] ranks, int[] order)
    {
      if (!NewPlayer)
      {
        return;
      }
      Jokers = true;
      // Same slot size formula as SpecialInit, so GetPos and GetRot place cards as the other
      // clients do.
      HandSize = 54 / ranks.Length + 1;
      _dealingSecond = _doublePack;

      foreach (var i in _deckCards)
      {
        i.SetActive(true);
      }
      for (var i = 0; i < Players.Count; i++)
      {
        ((PresidentPlayer) Players[i]).Rank = (PRank) ranks[i];
        ((PresidentPlayer) Players[i]).NextRank = PRank.Neutral;
      }
      Order.Clear();
      foreach (var i in order)
      {
        Order.Add(i);
      }
      NewPlayer = false;

      // NewPlayer is cleared first, so this call runs the full board setup instead of asking
      // again.
      InitBoardSpecial();
    }

    #endregion

    #region PlayerLeft
    protected override void PlayerLeftRoom(Player otherPlayer)
    {
      StartCoroutine(WaitForInitToRemove(otherPlayer));
    }
    /// <summary>
    /// When another player leaves, waits for any pending join to finish, then removes the leaver
    /// and lets the master restart.
    /// </summary>
    private IEnumerator WaitForInitToRemove(Player otherPlayer)
    {
      while (NewPlayerWait)
      {
        yield return new WaitForFixedUpdate();
      }
      // With two or fewer players left the game cannot go on, so this client leaves too. A table that joined
      // this round has no Order yet and waits for the master's restart.
      if (Order.Count <= 2 && PhotonNetwork.InRoom && !NewPlayer)
      {
        PhotonNetwork.LeaveRoom(true);
        yield break;
      }
      // Every name plate is hidden, and the restart below shows them again.
      foreach (var i in PlayerInfos)
      {
        i.Remove();
      }

      var leaving = Players.FindIndex(x => x != null && x.Uid == otherPlayer.UserId);
      if (leaving == -1)
      {
        yield break;
      }
      var orderPos = Order.FindIndex(x => x == leaving);
      if (orderPos == -1)
      {
        yield break;
      }

      // The slot is nulled rather than removed, so Order entries keep pointing at the right
      // players; WaitForInit refills the first null slot.
      Players[leaving].ClearPlayer();
      Players[leaving] = null;
      Order.RemoveAt(orderPos);

      if (PhotonNetwork.IsMasterClient)
      {
        Start();
      }
    }
    #endregion

    protected override void MasterLeftRoom(Player newMaster)
    {
      if (newMaster.UserId == PhotonNetwork.LocalPlayer.UserId)
      {
        _cardCanvas.MasterConsole.SetActive(true);
      }
    }
  }
}
