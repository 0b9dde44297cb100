/*
 * Runs a poker hand over Photon in which each player gets two private cards and five shared cards
 * are dealt in stages of three, one and one. Seats are shuffled once, then Order lists the seat
 * indices in turn order and rotates the dealer button each hand. Blinds are posted and the turn
 * pointer walks Order; whenever it comes back to the last raiser, the betting round closes and the
 * next shared cards appear. Actions reach every client through the "PlayerAction" RPC, so each
 * client applies the same bids and folds to its own copy of _pot, _currentBid, _firstPlayer and
 * the token counts. When someone joins, the master saves each stack and broadcasts the balances
 * through SetTokens, which then starts a new hand.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using PlayerSetup;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Card_Games.Poker
{
    /// <summary>
    /// Fills in BasicCardGen's hooks for poker. A seat index addresses both Players and
    /// PlayerInfos, while CurrentTurn and _firstPlayer are positions within Order.
    /// </summary>
    public class PokerHandler : BasicCardGen
    {
        /// <summary>
        /// Starting stack for a new seat, and the default in CheckJoin for any seat whose Uid is
        /// not in the saved snapshot.
        /// </summary>
        private const int BaseTokens = 10000;
        
        /// <summary>
        /// Amount the dealer posts as the big blind; it also sets _currentBid and the minimum raise
        /// step (LastBid) when a hand starts.
        /// </summary>
        private const int DealerBet = 100;

        [SerializeField] private InputCanvas _inputCanvas;
        /// <summary>
        /// Shared cards: slots 0–2 hold the first three, slot 3 the fourth and slot 4 the fifth. A
        /// null slot means that card is not dealt yet, which is how Reveal picks the next stage.
        /// </summary>
        private readonly Card[] _river;

        private int _pot;
        public TMP_Text PotText;

        /// <summary>
        /// Highest total Paid by any player in the current betting round. PlayerActionSpecial
        /// raises it and NewTurn resets it to 0.
        /// </summary>
        private int _currentBid;
        /// <summary>
        /// Order position of the last raiser. When CurrentTurn wraps back to it, the betting round
        /// ends.
        /// </summary>
        private int _firstPlayer;
        /// <summary>
        /// Stays true until the pointer has reached the last Order slot once. CurrentTurn starts at
        /// -1 and first lands on 0, which equals _firstPlayer, so without this flag the opening
        /// turn would close the round at once.
        /// </summary>
        private bool _isFirstTurn;
        /// <summary>
        /// Players still in the hand. When it drops to 1, NextTurn pays the pot to that player
        /// without a showdown.
        /// </summary>
        private int _remainingPlayers;

        /// <summary>
        /// Parallel to _tokens. The master fills both in PlayerEnteredRoom, and CheckJoin reads and
        /// clears them.
        /// </summary>
        private readonly List<string> _uIds;
        private readonly List<int> _tokens;

        /// <summary>
        /// Holds each seat number 0–7 once; the base class reads it through GetMaxOrder.
        /// </summary>
        private readonly List<int> _maxOrder = new List<int>
            {0, 5, 3, 7, 1, 4, 2, 6};

        /// <summary>
        /// Creates a PokerPlayer with BaseTokens for each uid and seats them in random order. With
        /// fewer than two players it returns before touching Players or the info panels.
        /// </summary>
        protected override void SpecialInit(string[] uidList, string[] nameList)
        {
            // Two private cards per player; RevealAll reads Hand[0] and Hand[1].
            HandSize = 2;
            
            List<CardPlayer> newPlayers = new List<CardPlayer>();
            int player;

            // nameList must be at least as long as uidList, since both are read by the same index.
            for (int i = 0; i < uidList.Length; i++)
            {
                newPlayers.Add(new PokerPlayer(nameList[i], uidList[i], BaseTokens));
            }

            if (newPlayers.Count < 2)
            {
                return;
            }

            // Each pass draws one remaining player at random and removes it, so any seating order
            // can come out. With three players the draw is among 3, then 2, then 1.
            while (newPlayers.Count != 0)
            {
                player = Random.Range(0, newPlayers.Count);

                Players.Add(newPlayers[player]);
                newPlayers.RemoveAt(player);
            }

            // After the seats are drawn: a card going back to the deck draws its sound from Random, and a table
            // that joined since the flop has no river.
            foreach (Card t in _river)
            {
                if (t != null)
                {
                    t.Remove();
                }
            }

            foreach (PlayerInfo it in PlayerInfos)
            {
                it.ResetInfo();
            }

            // Seat i of Players uses panel i, and i is also passed as the panel's seat number,
            // which Init uses to place it.
            for (int i = 0; i < Players.Count; i++)
            {
                PlayerInfos[i].Init(Players[i].Name, BaseTokens, i);
            }
            
            _inputCanvas.SetBidStep(50);
            _inputCanvas.SetTurn(false);
        }

        /// <summary>
        /// Runs on the master only. It builds one token value per seat, using the saved stack for
        /// any Uid found in the snapshot and BaseTokens for everyone else. For example, if the
        /// snapshot gave uid A 8000 and A now sits at seat 1, then tokens[1] is 8000 and a newcomer
        /// gets 10000.
        /// </summary>
        protected override void CheckJoin()
        {
            // Cleared on every client, including those that return at the next check.
            NewPlayer = false;

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            int[] tokens = new int[Players.Count];

            for (int i = 0; i < tokens.Length; i++)
            {
                tokens[i] = BaseTokens;
            }

            for (int i = 0; i < Players.Count; i++)
            {
                int index = _uIds.FindIndex(x => x == Players[i].Uid);

                if (index != -1)
                {
                    tokens[i] = _tokens[index];
                }
            }
            
            // Every client applies the array, and SetTokens then calls NewGame.
            PhotonView.RPC("SetTokens", RpcTarget.All, tokens);
            
            // Emptied so a later join does not reuse this snapshot.
            _uIds.Clear();
            _tokens.Clear();
        }

        /// <summary>
        /// Resets each seat for a new hand. A player with zero tokens sits the hand out. TurnTokens
        /// records the stack at the start of the hand, and that value is what gets saved if someone
        /// joins mid-hand. Shared cards from the last hand are then removed.
        /// </summary>
        protected override void NewGameSpecial()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i] != null)
                {
                    Players[i].ClearPlayer();
                    Players[i].IsPlaying = ((PokerPlayer) Players[i]).Tokens != 0;

                    if (Players[i].IsPlaying)
                    {
                        ((PokerInfo) PlayerInfos[i]).ToggleBid(true, i);
                    }
                    
                    ((PokerInfo) PlayerInfos[i]).ToggleWinner(false);
                    ((PokerPlayer) Players[i]).TurnTokens = ((PokerPlayer) Players[i]).Tokens;
                }
            }

            // Recounted from IsPlaying, so seats with no tokens are not counted.
            _remainingPlayers = 0;
            
            foreach (CardPlayer it in Players)
            {
                if (it != null && it.IsPlaying)
                {
                    _remainingPlayers++;
                }
            }
            
            for (int i = 0; i < 5; i++)
            {
                if (_river[i] != null)
                {
                    _river[i].Remove();
                    _river[i] = null;
                }
            }
        }

        /// <summary>
        /// Moves the button. The previous dealer, last in Order, loses the token; Order rotates
        /// until a playing seat is at the front; that seat becomes dealer and moves to the end.
        /// With Order [0,1,2,3] and everyone playing, the result is [1,2,3,0]: seat 0 posts 100,
        /// seat 3 posts 50, and the first turn goes to seat 1.
        /// </summary>
        protected override void InitBoardSpecial()
        {
            ((PokerInfo) PlayerInfos[Order[Order.Count - 1]]).ToggleDealer(false);

            // At least one seat must have IsPlaying set, or this loop keeps rotating.
            while (!Players[Order[0]].IsPlaying)
            {
                Order.Add(Order[0]);
                Order.RemoveAt(0);
            }
            
            ((PokerInfo) PlayerInfos[Order[0]]).ToggleDealer(true);
            Order.Add(Order[0]);
            Order.RemoveAt(0);

            _isFirstTurn = true;
            // Set to -1 so the first NextTurn increment lands on Order[0].
            CurrentTurn = -1;
            _firstPlayer = 0;

            _pot = 0;
            PotText.text = "Current Pot : 0 Tokens";
            _inputCanvas.LastBid = DealerBet;
            _currentBid = DealerBet;

            int blind = Order.Count - 1;
            Bid(Order[blind], DealerBet);
            
            // A blind of 0 means Order holds a single seat, so no small blind is posted.
            if (blind == 0)
            {
                return;
            }
            
            blind--;

            // Walks backward past seats that are sitting out to find the small blind.
            while (!Players[Order[blind]].IsPlaying)
            {
                blind--;
            }
            
            Bid(Order[blind], 50);
            
            Debug.Log("This turn :");
            foreach (int it in Order)
            {
                if (Players[it] != null && Players[it].IsPlaying)
                {
                    Debug.Log(Players[it].Name + " " + ((PokerPlayer) Players[it]).Paid);
                }
            }
        }

        protected override List<int> GetMaxOrder()
        {
            return _maxOrder;
        }

        /// <summary>
        /// Sets IsOwner only on the client whose UserId matches the seat's Uid.
        /// </summary>
        protected override void DistributeCardSpecial(Card card, int index)
        {
            Players[index].Hand.Add(card);
            
            if (PhotonNetwork.LocalPlayer.UserId == Players[index].Uid)
            {
                card.IsOwner = true;
            }
        }

        /// <summary>
        /// Moves the turn on. With one player left, that player takes the pot and the empty hand
        /// list makes DeclareWinner show Unknown. Otherwise the pointer steps around Order; on a
        /// return to _firstPlayer after the first pass, NewTurn resets the bids and Reveal deals
        /// more shared cards or goes to the showdown. Seats that folded or have no tokens left are
        /// passed over by starting this coroutine again.
        /// </summary>
        protected override IEnumerator NextTurn()
        {
            if (_remainingPlayers == 1)
            {
                List<int> winners = new List<int>();
                // The first non-null seat still playing is the only one left.
                winners.Add(Players.FindIndex(x => x != null && x.IsPlaying));
                
                DeclareWinner(winners, new List<HandCheck.HandCode>());

                yield break;
            }
            
            // Wraps around: with 4 entries, 3 becomes 0.
            CurrentTurn = (CurrentTurn + 1) % Order.Count;

            // NewTurn sets both CurrentTurn and _firstPlayer to 0, so the next betting round
            // starts at Order[0].
            if (CurrentTurn == _firstPlayer && !_isFirstTurn)
            {
                NewTurn();
                
                if (Reveal())
                {
                    yield break;
                }
                
                // Waits longer than a card placement takes: the first three cards take 3×0.25+1 =
                // 1.75 s, and the fourth and fifth 1.5 s each.
                yield return new WaitForSeconds(2.25f);
            }

            // With 4 entries and no raise, turns go 0, 1, 2, 3; at 3 the flag clears, and the next
            // step to 0 closes the round.
            if (CurrentTurn == Order.Count - 1)
            {
                _isFirstTurn = false;
            }

            // A player with 0 tokens has bet everything, so their turn is skipped.
            if (Players[Order[CurrentTurn]].IsPlaying && ((PokerPlayer) Players[Order[CurrentTurn]]).Tokens != 0)
            {
                PlayerInfos[Order[CurrentTurn]].ToggleTurnBorder(true);

                // Only the acting player's client gets the input controls; the other clients just
                // show the turn border.
                if (Players[Order[CurrentTurn]].Uid == PhotonNetwork.LocalPlayer.UserId)
                {
                    EnableTurn();
                }
            }
            else
            {
                
                StartCoroutine(NextTurn());
            }
        }

        /// <summary>
        /// x and y are the horizontal and vertical offsets of the top and bottom rows; z is the
        /// horizontal offset of the side seats.
        /// </summary>
        private readonly Vector3 _positions = new Vector3(90f, 85f, 175f);
        private const int DeltaPos = 15;
        /// <summary>
        /// index / 2 gives the seat and index % 2 picks the left or right card, offset by DeltaPos.
        /// Seats 0, 2 and 6 sit at y = -85, seats 1, 3 and 7 at y = 85, and seats 4 and 5 at x =
        /// 175 and -175. For example, index 5 is seat 2, odd, so it goes to (90+15, -85) = (105,
        /// -85).
        /// </summary>
        protected override Vector2 GetPos(int index)
        {
            int set = index / 2;
            if (set == 0 || set == 2 || set == 6)
            {
                return new Vector2((set == 0 ? -1 : set == 2 ? 1 : 0) * _positions.x +
                                   (index % 2 == 0 ? -1 : 1) * DeltaPos, -_positions.y);
            }
            
            if (set == 1 || set == 3 || set == 7)
            {
                return new Vector2((set == 3 ? -1 : set == 1 ? 1 : 0) * _positions.x +
                                   (index % 2 == 0 ? -1 : 1) * DeltaPos, _positions.y);
            }

            if (set == 4 || set == 5)
            {
                return new Vector2((set == 4 ? 1 : -1) * _positions.z,
                                   (set == 4 ? 1 : -1) * (index % 2 == 0 ? -1 : 1) * DeltaPos);
            }

            // Used for any index of 16 or more.
            return Vector2.zero;
        }

        /// <summary>
        /// Base angle by seat: 0 for the bottom row, 180 for the top row, 90 for seat 4 and 270 for
        /// seat 5. The two cards of a pair tilt ±5° from that; index 8 (seat 4, even) gives 95.
        /// </summary>
        protected override int GetRot(int index)
        {
            int set = index / 2;

            if (set == 0 || set == 2 || set == 6)
            {
                return index % 2 != 0 ? -5 : 5;
            }
            
            if (set == 1 || set == 3 || set == 7)
            {
                return 180 + ((index % 2 == 0) ? -5 : 5);
            }

            if (set == 4)
            {
                return 90 + ((index % 2 == 0) ? 5 : -5);
            }
            
            if (set == 5)
            {
                return 270 + ((index % 2 == 0) ? 5 : -5);
            }
            
            return 0;
        }

        /// <summary>
        /// The arguments match the (bool, int) pair sent by OnClick_EndTurn: true means bid
        /// args[1], false means fold. Total Paid above _currentBid counts as a raise, so LastBid
        /// becomes the raise size and the raiser becomes _firstPlayer, which gives everyone else
        /// another turn. For example, with _currentBid at 100, a Paid of 300 sets LastBid to 200
        /// and _currentBid to 300.
        /// </summary>
        protected override void PlayerActionSpecial(params object[] args)
        {
            if ((bool) args[0])
            {
                Bid(Order[CurrentTurn],  (int) args[1]);
                int paid = ((PokerPlayer) Players[Order[CurrentTurn]]).Paid;

                if (paid > _currentBid)
                {
                    _inputCanvas.LastBid = paid - _currentBid;
                    _currentBid = paid;
                    _firstPlayer = CurrentTurn;
                }
            }
            else
            {
                // A fold drops the player from the hand and from _remainingPlayers, and hides
                // their bid text.
                Players[Order[CurrentTurn]].ClearPlayer();
                Players[Order[CurrentTurn]].IsPlaying = false;
                _remainingPlayers--;
                
                ((PokerInfo) PlayerInfos[Order[CurrentTurn]]).ToggleBid(false, Order[CurrentTurn]);
            }
        }

        /// <summary>
        /// Handles text commands. "set", "add" and "remove" find the first seat whose name equals
        /// args[1] and do nothing if no seat matches or args[2] does not parse as a number. Only
        /// "remove" stops the stack at 0.
        /// </summary>
        protected override void ExecuteCommandSpecial(params object[] args)
        {
            string command = (string) args[0];

            switch (command)
            {
                // On a client that is not the master, "new" matches no case and does nothing.
                case "new" when PhotonNetwork.IsMasterClient:
                    Start();
                    break;
                
                case "fold":
                    _inputCanvas.SetTurn(false);
                    PlayerAction(false, 0);
                    break;
                
                case "set":
                    int seat = Players.FindIndex(x => x != null && x.Name == (string) args[1]);

                    if (seat != -1 && int.TryParse((string) args[2], out int amount))
                    {
                        ((PokerPlayer) Players[seat]).Tokens = amount;
                        
                        ((PokerInfo) PlayerInfos[seat]).UpdateTokens(((PokerPlayer) Players[seat]).Tokens);
                    }
                    break;
                
                case "add":
                    seat = Players.FindIndex(x => x != null && x.Name == (string) args[1]);

                    if (seat != -1 && int.TryParse((string) args[2], out amount))
                    {
                        ((PokerPlayer) Players[seat]).Tokens += amount;
                        
                        ((PokerInfo) PlayerInfos[seat]).UpdateTokens(((PokerPlayer) Players[seat]).Tokens);
                    }
                    break;
                
                case "remove":
                    seat = Players.FindIndex(x => x != null && x.Name == (string) args[1]);

                    if (seat != -1 && int.TryParse((string) args[2], out amount))
                    {
                        ((PokerPlayer) Players[seat]).Tokens -= amount;

                        if (((PokerPlayer) Players[seat]).Tokens < 0)
                        {
                            ((PokerPlayer) Players[seat]).Tokens = 0;
                        }
                        
                        ((PokerInfo) PlayerInfos[seat]).UpdateTokens(((PokerPlayer) Players[seat]).Tokens);
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks the stage from the first empty slot: all empty deals three cards, slot 3 empty
        /// deals one, slot 4 empty deals the last. Once all are filled it starts the showdown and
        /// returns true, so NextTurn stops there.
        /// </summary>
        private bool Reveal()
        {
            if (_river[0] == null)
            {
                StartCoroutine(PlaceMiddleCards(0));
            }
            else if (_river[3] == null)
            {
                StartCoroutine(PlaceMiddleCards(1));
            }
            else if (_river[4] == null)
            {
                StartCoroutine(PlaceMiddleCards(2));
            }
            else
            {
                StartCoroutine(RevealAll());

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stage 0 places three cards 0.25 s apart at x = -52, -17 and 18, then turns them face up
        /// together after 1 s. Stages 1 and 2 place one card each at x = 53 and 88, keeping the
        /// 35-unit spacing.
        /// </summary>
        private IEnumerator PlaceMiddleCards(int state)
        {
            switch (state)
            {
                case 0:
                    // First three cards
                    for (int i = 0; i < 3; i++)
                    {
                        yield return new WaitForSeconds(0.25f);

                        _river[i] = NewCard(Deck.Pop(),
                            new Vector2(i == 0 ? -52 : i == 1 ? -17 : 18,
                                0), 0);
                    }

                    yield return new WaitForSeconds(1f);
                    
                    _river[0].Reveal();
                    _river[1].Reveal();
                    _river[2].Reveal();

                    break;
                
                case 1:
                    yield return new WaitForSeconds(0.5f);
                    
                    // Fourth card
                    _river[3] = NewCard(Deck.Pop(), new Vector2(35 + 18, 0), 0);
                    
                    yield return new WaitForSeconds(1f);
                    
                    _river[3].Reveal();

                    break;
                
                case 2:
                    yield return new WaitForSeconds(0.5f);
                    
                    // Fifth card
                    _river[4] = NewCard(Deck.Pop(), new Vector2(35 + 35 + 18, 0), 0);
                    
                    yield return new WaitForSeconds(1f);
                    
                    _river[4].Reveal();

                    break;
            }
        }

        /// <summary>
        /// Shows the two private cards of every player still in the hand. CheckWinner returns the
        /// winning seats and fills bestHands, and the payout follows after a 1 s pause.
        /// </summary>
        private IEnumerator RevealAll()
        {
            foreach (CardPlayer it in Players)
            {
                if (it != null && it.IsPlaying)
                {
                    it.Hand[0].Reveal();
                    it.Hand[1].Reveal();
                }
            }

            List<HandCheck.HandCode> bestHands = new List<HandCheck.HandCode>();
            
            List<int> winners = HandCheck.CheckWinner(Players, _river, bestHands);
            
            Debug.Log("aaaa");
            yield return new WaitForSeconds(1f);
            Debug.Log("bbb");
            
            DeclareWinner(winners, bestHands);
        }

        /// <summary>
        /// Starts a betting round: every seat's Paid and _currentBid go to 0, the minimum bid
        /// returns to 50, and the turn restarts at Order[0].
        /// </summary>
        private void NewTurn()
        {
            _firstPlayer = 0;
            CurrentTurn = 0;
            _inputCanvas.LastBid = 50;
            _currentBid = 0;

            foreach (int it in Order)
            {
                ((PokerPlayer) Players[it]).Paid = 0;
                
                if (Players[it].IsPlaying)
                {
                    ((PokerInfo) PlayerInfos[it]).UpdateBid(0, it);
                }
            }
        }

        private void EnableTurn()
        {
            _inputCanvas.SetTurn(true);
            // The input limits come from the bid to match and the acting player's stack.
            _inputCanvas.SetBidLimits(_currentBid, (PokerPlayer) Players[Order[CurrentTurn]]);
        }

        /// <summary>
        /// Sends to RpcTarget.All, so the sender's own client applies the action through the same
        /// RPC as everyone else.
        /// </summary>
        public void OnClick_EndTurn(bool bidding)
        {
            _inputCanvas.SetTurn(false);
            
            PhotonView.RPC("PlayerAction", RpcTarget.All, bidding, _inputCanvas.GetBid());
        }

        /// <summary>
        /// Limits the amount to between 0 and the player's Tokens, so a short stack goes all in:
        /// with 80 tokens, a bid of 100 becomes 80 and leaves 0. The amount moves from Tokens into
        /// Paid and the pot.
        /// </summary>
        private void Bid(int player, int amount)
        {
            if (amount < 0)
            {
                amount = 0;
            }

            if (((PokerPlayer) Players[player]).Tokens < amount)
            {
                amount = ((PokerPlayer) Players[player]).Tokens;
            }
            
            ((PokerPlayer) Players[player]).Tokens -= amount;
            ((PokerPlayer) Players[player]).Paid += amount;

            ((PokerInfo) PlayerInfos[player]).UpdateTokens(((PokerPlayer) Players[player]).Tokens);
            ((PokerInfo) PlayerInfos[player]).UpdateBid(((PokerPlayer) Players[player]).Paid, player);
            
            _pot += amount;
            PotText.text = "Current Pot : " + Utilities.FormatNum.Format((uint)_pot) + " Tokens";
        }

        /// <summary>
        /// Splits the pot evenly among the winners; a pot of 1001 with two winners gives 501 and
        /// 500.
        /// </summary>
        public void DeclareWinner(List<int> winners, List<HandCheck.HandCode> best)
        {
            foreach (int it in winners)
            {
                Debug.Log(Players[it].Name);
                // What doesn't divide evenly goes to the first winner.
                ((PokerPlayer) Players[it]).Tokens += _pot / winners.Count + (it == winners[0] ? _pot % winners.Count : 0);
                ((PokerInfo) PlayerInfos[it]).UpdateTokens(((PokerPlayer) Players[it]).Tokens);
                ((PokerInfo) PlayerInfos[it]).ToggleWinner(true);
            }

            // An empty list means everyone else folded, so only the first winner's panel shows
            // Unknown.
            if (best.Count == 0)
            {
                ((PokerInfo) PlayerInfos[winners[0]]).ShowBest(HandCheck.HandCode.Unknown);
            }
            else
            {
                for (int i = 0; i < Players.Count; i++)
                {
                    // best is indexed by seat, so CheckWinner must provide one entry for each
                    // seat.
                    if (Players[i] != null)
                        ((PokerInfo) PlayerInfos[i]).ShowBest(best[i]);
                }
            }

            // After the payout, TurnTokens holds the new stack, so a later join snapshot includes
            // the winnings.
            foreach (CardPlayer it in Players)
            {
                if (it != null)
                {
                    ((PokerPlayer) it).TurnTokens = ((PokerPlayer) it).Tokens;
                }
            }
            
            _pot = 0;
            PotText.text = "Current Pot : 0 Tokens";
            
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.Log("ccc");
                
                _inputCanvas.NewGame();
            }
        }

        /// <summary>
        /// Runs on every client. It sets seat i's stack to tokens[i] in the order CheckJoin built
        /// them, then starts a new hand.
        /// </summary>
        [PunRPC]
        public void SetTokens(int[] tokens)
        {
            for (int i = 0; i < tokens.Length; i++)
            {
                ((PokerPlayer) Players[i]).Tokens = tokens[i];
                ((PokerPlayer) Players[i]).TurnTokens = tokens[i];
                ((PokerInfo) PlayerInfos[i]).UpdateTokens(tokens[i]);
            }
            
            NewGame();
        }

        /// <summary>
        /// Sets NewPlayer so CheckJoin runs. The master saves each seat's TurnTokens, the stack at
        /// the start of the hand, so bets from the interrupted hand are handed back when Start
        /// restarts the game.
        /// </summary>
        protected override void PlayerEnteredRoom(Player otherPlayer)
        {
            Debug.Log(otherPlayer.NickName);
            NewPlayer = true;
            _inputCanvas.ResetInput();
            
            if (PhotonNetwork.IsMasterClient)
            {
                foreach (CardPlayer player in Players)
                {
                    if (player != null)
                    {
                        _uIds.Add(player.Uid);
                        _tokens.Add(((PokerPlayer) player).TurnTokens);
                    }
                }
                
                Start();
            }
        }

        protected override void JoinedRoom()
        {
            NewPlayer = true;
        }

        protected override void PlayerLeftRoom(Player otherPlayer)
        {
            StartCoroutine(WaitForInit(otherPlayer));
        }

        /// <summary>
        /// Waits one fixed step at a time until NewPlayerWait clears, then removes the leaving
        /// seat. The dealer token passes to the previous Order entry if needed, and the seat is
        /// nulled and taken out of Order. CurrentTurn and _firstPlayer are adjusted so they still
        /// point at the same players.
        /// </summary>
        private IEnumerator WaitForInit(Player otherPlayer)
        {
            while (NewPlayerWait)
            {
                yield return new WaitForFixedUpdate();
            }

            // Two entries before removal means only one player would remain, so this client leaves
            // the room.
            if (Order.Count == 2 && PhotonNetwork.InRoom) // End the game
            {
                PhotonNetwork.LeaveRoom();
                
                yield break;
            }
            
            int leaving = Players.FindIndex(x => x != null && x.Uid == otherPlayer.UserId);
            
            if (leaving == -1)
            {
                yield break;
            }
            
            int orderPos = Order.FindIndex(x => x == leaving);

            if (orderPos == -1)
            {
                yield break;
            }
            
            // The last Order entry is the dealer; the button passes to the entry just before it.
            if (orderPos == Order.Count - 1)
            {
                ((PokerInfo) PlayerInfos[Order[orderPos]]).ToggleDealer(false);
                ((PokerInfo) PlayerInfos[Order[orderPos - 1]]).ToggleDealer(true);
            }

            if (Players[leaving].IsPlaying)
            {
                _remainingPlayers--;
            }
            
            Players[leaving].ClearPlayer();
            PlayerInfos[leaving].Remove();
            Players[leaving] = null;
            Order.RemoveAt(orderPos);

            // If the leaver was acting, the pointer steps back one so NextTurn's increment lands
            // on the next player. With Order [4,1,6] and seat 1 acting, Order becomes [4,6],
            // CurrentTurn becomes 0, and NextTurn moves to seat 6.
            if (orderPos == CurrentTurn)
            {
                CurrentTurn = CurrentTurn == 0 ? Order.Count - 1 : CurrentTurn - 1;
                StartCoroutine(NextTurn());
            }
            else if (orderPos < CurrentTurn)
            {
                CurrentTurn--;
            }

            if (orderPos < _firstPlayer)
            {
                _firstPlayer--;
            }
        }

        /// <summary>
        /// Shows the master console only on the client that has become master.
        /// </summary>
        protected override void MasterLeftRoom(Player newMaster)
        {
            if (newMaster.UserId == PhotonNetwork.LocalPlayer.UserId)
            {
                _inputCanvas.MasterConsole.SetActive(true);
            }
        }

        /// <summary>
        /// The readonly collections are created here, before any Unity callback uses them.
        /// </summary>
        public PokerHandler()
        {
            _river = new Card[5];

            _uIds = new List<string>();
            _tokens = new List<int>();
        }
    }
}
