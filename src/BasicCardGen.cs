using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Card_Games
{
    /// <summary>
    /// The table that both games derive from: its seats, the deck and the deal, the turns, the console, the
    /// emotes and the room's callbacks. Every player's machine runs its own copy, kept in step by RPCs and a
    /// shared random seed.
    /// </summary>
    public abstract class BasicCardGen : MonoBehaviourPunCallbacks
    {
        [SerializeField] protected PlayerInfo[] PlayerInfos;
        [SerializeField] private Card _cardPrefab;
        [SerializeField] private CardsThemes _themes;
        [SerializeField] private int _theme;
        [SerializeField] private Transform _deck;
        [SerializeField] private Sprite[] _emotes;
        [SerializeField] private TMP_InputField _console;

        protected readonly List<CardPlayer> Players = new List<CardPlayer>();
        /// <summary>Seat indices in turn order.</summary>
        protected readonly List<int> Order = new List<int>();
        /// <summary>Card codes: suit * 13 + value, the jokers 52 and 53.</summary>
        protected readonly Stack<int> Deck = new Stack<int>();
        protected PhotonView PhotonView;

        protected int HandSize;
        protected bool Jokers;
        protected float DistributeSpeed = 0.15f;
        /// <summary>Index into Order.</summary>
        protected int CurrentTurn;
        /// <summary>True on a table that joined a game in progress until the table's state has reached it.</summary>
        protected bool NewPlayer;
        /// <summary>True from the start of a game until its deal is done.</summary>
        protected bool NewPlayerWait;

        private int _cardUid;

        //--------------------------

        protected abstract void SpecialInit(string[] uidList, string[] nameList);

        protected abstract void CheckJoin();

        protected abstract void NewGameSpecial();

        protected abstract void InitBoardSpecial();

        /// <summary>The seats in the order that play goes around the table.</summary>
        protected abstract List<int> GetMaxOrder();

        protected abstract void DistributeCardSpecial(Card card, int index);

        /// <summary>True asks for another deal instead of starting the turns.</summary>
        protected virtual bool DistributeHandsSpecial() => false;

        protected abstract IEnumerator NextTurn();

        protected abstract Vector2 GetPos(int index);

        protected abstract int GetRot(int index);

        protected abstract void PlayerActionSpecial(params object[] args);

        protected abstract void ExecuteCommandSpecial(params object[] args);

        protected abstract void PlayerEnteredRoom(Player otherPlayer);

        protected abstract void JoinedRoom();

        protected abstract void PlayerLeftRoom(Player otherPlayer);

        protected abstract void MasterLeftRoom(Player newMaster);

        //--------------------------

        private void Awake()
        {
            PhotonView = GetComponent<PhotonView>();
        }

        /// <summary>
        /// On the master only: sends the room's players and a seed to every table, which starts over with them.
        /// </summary>
        protected void Start()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            Player[] players = PhotonNetwork.PlayerList;
            PhotonView.RPC("InitTable", RpcTarget.All, players.Select(x => x.UserId).ToArray(),
                players.Select(x => x.NickName).ToArray(), (int) DateTime.Now.Ticks);
        }

        /// <summary>
        /// Stops what the table was still running, seats the players and builds Order from the seats taken. A
        /// table where SpecialInit seated nobody stays empty. The old hands go before the seed is set, as a card
        /// moving back to the deck draws its sound from Random.
        /// </summary>
        [PunRPC]
        public void InitTable(string[] uidList, string[] nameList, int seed)
        {
            StopAllCoroutines();

            foreach (CardPlayer it in Players)
            {
                it?.ClearPlayer();
            }

            Random.InitState(seed);

            Players.Clear();
            Order.Clear();
            NewPlayer = false;
            NewPlayerWait = false;

            SpecialInit(uidList, nameList);

            if (Players.Count == 0)
            {
                return;
            }

            Order.AddRange(GetMaxOrder().Where(x => x < Players.Count));
            CheckJoin();
        }

        /// <summary>The next hand or round: players, tokens and ranks are kept.</summary>
        [PunRPC]
        public void NewGame()
        {
            NewPlayerWait = true;
            _cardUid = 0;

            NewGameSpecial();
            InitBoardSpecial();

            if (PhotonNetwork.IsMasterClient)
            {
                PhotonView.RPC("NewCards", RpcTarget.AllViaServer, (int) DateTime.Now.Ticks);
            }
        }

        [PunRPC]
        public void NewCards(int seed)
        {
            StartCoroutine(Distribute(seed));
        }

        /// <summary>
        /// Shuffles the deck from the seed and deals HandSize rounds, one card to each playing seat in Order per
        /// round while cards last; then the turns start, unless DistributeHandsSpecial asks for another deal.
        /// </summary>
        private IEnumerator Distribute(int seed)
        {
            // A table that joined mid-game deals once the game's state has reached it.
            while (NewPlayer)
            {
                yield return null;
            }

            Random.InitState(seed);
            List<int> cards = Enumerable.Range(0, Jokers ? 54 : 52).ToList();
            Deck.Clear();

            while (cards.Count != 0)
            {
                int pick = Random.Range(0, cards.Count);
                Deck.Push(cards[pick]);
                cards.RemoveAt(pick);
            }

            for (int n = 0; n < HandSize && Deck.Count != 0; n++)
            {
                foreach (int seat in Order.ToArray())
                {
                    if (Deck.Count == 0 || Players[seat] == null || !Players[seat].IsPlaying)
                    {
                        continue;
                    }

                    DistributeCardSpecial(NewCard(Deck.Pop(), GetPos(seat * HandSize + n), GetRot(seat * HandSize + n)),
                        seat);

                    yield return new WaitForSeconds(DistributeSpeed);
                }
            }

            if (DistributeHandsSpecial())
            {
                yield break;
            }

            // The turns start once the last card dealt has reached its seat, and so the player's hand.
            yield return new WaitForSeconds(Card.MaxMoveTime);
            NewPlayerWait = false;
            StartCoroutine(NextTurn());
        }

        /// <summary>The uid counts up the same way on every table.</summary>
        protected Card NewCard(int code, Vector2 position, int rotation)
        {
            Card card = Instantiate(_cardPrefab);

            card.Suit = (ESuit) (code / 13);
            card.Value = code >= 52 ? EValue.Joker : (EValue) (code % 13);
            card.InitCard(position, rotation, _themes.GetTheme(_theme)[code], _deck.position, _cardUid++);

            return card;
        }

        /// <summary>A table that joined mid-game has no turns to follow until the game's state reaches it.</summary>
        [PunRPC]
        public void PlayerAction(params object[] args)
        {
            if (NewPlayer)
            {
                return;
            }

            PlayerInfos[Order[CurrentTurn]].ToggleTurnBorder(false);
            PlayerActionSpecial(args);
            StartCoroutine(NextTurn());
        }

        [PunRPC]
        public void ExecuteCommand(params object[] args)
        {
            ExecuteCommandSpecial(args);
        }

        //--------------------------

        /// <summary>The master's console line, split on spaces, goes to every table.</summary>
        public void OnClick_SendCommand()
        {
            PhotonView.RPC("ExecuteCommand", RpcTarget.All, _console.text.Split(' '));
            _console.text = "";
        }

        public void OnClick_NewGame()
        {
            PhotonView.RPC("NewGame", RpcTarget.All);
        }

        public void OnClick_Emote(int emote)
        {
            PhotonView.RPC("ShowEmote", RpcTarget.All, PhotonNetwork.LocalPlayer.UserId, emote);
        }

        [PunRPC]
        public void ShowEmote(string uid, int emote)
        {
            int seat = Players.FindIndex(x => x != null && x.Uid == uid);

            if (seat != -1)
            {
                PlayerInfos[seat].DisplayEmote(_emotes[emote]);
            }
        }

        //--------------------------

        public override void OnJoinedRoom()
        {
            JoinedRoom();
        }

        /// <summary>A player entering a room whose table has no game yet makes the master start one.</summary>
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            if (Players.Count == 0)
            {
                Start();
                return;
            }

            PlayerEnteredRoom(newPlayer);
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            PlayerLeftRoom(otherPlayer);
        }

        public override void OnMasterClientSwitched(Player newMasterClient)
        {
            MasterLeftRoom(newMasterClient);
        }

        /// <summary>Back to the launcher.</summary>
        public override void OnLeftRoom()
        {
            SceneManager.LoadScene(0);
        }
    }
}
