using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Card_Games.President

{
    /*
    * Class representing the canvas of cards and their updates when
    * mouse interacts
	*/
    public class InteractiveCardCanvas : MonoBehaviour
    {
        
        [SerializeField] private GameObject _newGame;           // go representing new game UI
        [SerializeField] private InteractiveCard _template;     // template of player card
        [SerializeField] private RectTransform _hand;           // player hand transform's ref
        [SerializeField] private RectTransform _handObject;     // player hand's object transform ref
        [SerializeField] private GameObject _showButton;        // show button ref
        [SerializeField] private GameObject _hideButton;        // hide button ref
        [SerializeField] private Image _handImage;              // background image of hand ref
        [SerializeField] private GameObject _middleIndicator;   // indicator to show middle ref
        [SerializeField] public GameObject MasterConsole;       // master console ref
        [SerializeField] private GameObject _openConsole;       // open button for console ref
        [SerializeField] private GameObject _consoleObject;     // object console ref 
        [SerializeField] private GameObject _giveButton;        // give card button for president ref

        private bool _givingCards;                              // if player is giving cards

        private readonly List<InteractiveCard> _cards = new List<InteractiveCard>(); // cards in hand
        private readonly List<int> _middle = new List<int>();   // ids of cards placed in middle
        private int[] _hist = new int[14];                      // number of cards in hand per value
        private float _scale = 1;                               // scale of cards in hand
        private int _refValue = -1;                             // value to follow this turn
        private int _currentValue = -1;                         // value of cards currently in middle
        private bool _isSleeping = true;                        // if it's not player's turn
        
        //hand properties
        private const int HandHeight = 120;
        
        //middle properties
        private const float MiddleLength = 145; 
        private const float MiddleHeight = 77.84f;
        
        //card layout properties
        private const int MinSize = 150;
        private const int MaxSize = 824;
        private const int DeltaX = 42;

        //pos and layout info
        private float _totalSize; 
        private float _delta;
        private float _start;

        //info about playable cards
        private int _nbCardsMax;

        [SerializeField] private GameObject _confirm;   // confirm ref
        [SerializeField] private GameObject _pass;      // pass ref
        public bool Skipping;                           // if cards played must match the reference value

        private bool _ascending;                        // tells if ascending

        //emotes
        public GameObject OpenEmotes;                   // open emote button ref
        public GameObject Emotes;                       // emote ref

        private void Start()
        {
            _handObject.sizeDelta = new Vector2(MinSize, HandHeight);

            //only display console if master client
            if (PhotonNetwork.IsMasterClient)
            {
                MasterConsole.SetActive(true);
            }
        }


        //returns gap between cards
        public float GetGap()
        {
            return DeltaX * _scale;
        }
     
        //returns the hand object
        public RectTransform GetHandObject()
        {
            return _handObject;
        }


        //returns the real height of the hand
        public float GetTrueHandHeight()
        {
            return HandHeight * _hand.localScale.y;
        }


        //if hand is hidden 
        public bool IsHandHidden()
        {
            return !_handImage.enabled;
        }

        
        //switch canvas back to previous one
        public void SwitchBack()
        {
            _newGame.gameObject.SetActive(false);
        }


        //reset UI to new game
        public void Reset()
        {
            StopAllCoroutines();
            foreach (var t in _cards)
            {
                Destroy(t.gameObject);
            }

            _cards.Clear();
            _middle.Clear();
            _scale = 1;
            _hist = new int[14];
            _handObject.sizeDelta = new Vector2(MinSize, HandHeight);
            _isSleeping = true;
            _middleIndicator.SetActive(false);
            _confirm.SetActive(false);
            _pass.SetActive(false);
            _refValue = -1;
            _currentValue = -1;
            _givingCards = false;
        }

        
        //update UI for next turn
        public void NextTurn(int nbCards, EValue refValue, bool skipping, bool ascending)
        {
            _isSleeping = false;
            _middle.Clear();
            _middleIndicator.SetActive(true);
            _refValue = (int) refValue;
            _nbCardsMax = nbCards;
            Skipping = skipping;
            _ascending = ascending;
            _currentValue = -1;
            UpdatePlayable();
            OnClick_ToggleHand(false);
            _pass.SetActive(nbCards != 0);
        }


        //sleep UI when not player's turn
        public void Sleep()
        {
            _isSleeping = true;
            _middleIndicator.SetActive(false);
            _confirm.SetActive(false);
            _pass.SetActive(false);
            foreach (var card in _cards)
            {
                card.Playable(true);
            }
        }

        
        //place cards in middle
        public void PlaceMiddle(int id , int value)
        {
            // A Two is accepted with any value, so it never sets the value that the other cards in
            // the middle must match.
            if (value != (int) EValue.Two)
            {
                _currentValue = value;
            }
            _middle.Add(id);
            UpdatePlayable();

            // With _nbCardsMax 0 the player is opening and any non-empty selection can be
            // confirmed; otherwise confirm or give appears only once exactly the required count is
            // in the middle.
            if (_nbCardsMax == 0 ? _middle.Count > 0 : _middle.Count == _nbCardsMax)
            {
                if (_givingCards)
                    _giveButton.SetActive(true);
                else 
                    _confirm.SetActive(true);
            }
        }

        
        //remove card from middle
        public void RemoveMiddle(int id)
        {
            // An id that NextTurn already cleared from _middle is passed over.
            _middle.Remove(id);

            if (_givingCards)
            {
                _giveButton.SetActive(false);
            }
            else
            {
                // When following, the required count can no longer be met after a removal, so
                // confirm stays visible only for an opening with cards still in the middle.
                _confirm.SetActive(_nbCardsMax == 0 && _middle.Count != 0);
            }
            
            if(_middle.Count == 0)
                _currentValue = -1;
            UpdatePlayable();
        }

        
        //check if mouse is in middle above hand
        public bool IsInMiddle()
        {
            if (_isSleeping)
                return false;
            Vector2 pos = Input.mousePosition;
            Vector2 hand = _hand.sizeDelta;
            Vector2 scale = _hand.localScale;
            // The middle zone is a box centred on the scaled hand's centre in screen pixels, with
            // a half-width of MiddleLength and a half-height of MiddleHeight, both scaled.
            return Mathf.Abs(pos.x - hand.x * scale.x / 2) < MiddleLength * scale.x &&
                   Mathf.Abs(pos.y - hand.y * scale.y / 2) < MiddleHeight * scale.y;
        }
        
        //update what cards are currently playable on the current turn
        private void UpdatePlayable()
        {
            foreach (var card in _cards)
            {
                card.Playable(IsPlayable(card.Value));
            }
        }
        
        //check if a card is playable
        private bool IsPlayable(int value)
        {   
            if (_givingCards) 
                return _middle.Count < _nbCardsMax;
            if (_nbCardsMax == 0)
                return IsValidOpening(value);
            return _middle.Count < _nbCardsMax && IsValidFollowing(value);
        }

        //check if a card is playable when it's an opening
        private bool IsValidOpening(int value)
        {
            return _currentValue == -1 || value == _currentValue || value == (int) EValue.Two;
        }

        //check if a card is playable when it's a following
        private bool IsValidFollowing(int value)
        {
            if (_currentValue != -1)
                return value == _currentValue || value == (int) EValue.Two;
            // The reference is already the strongest normal value for the current direction, so
            // only Twos can follow, and only if the hand holds enough of them.
            if(_refValue == (_ascending ? (int) EValue.Ace : (int) EValue.Three))
                return value == (int) EValue.Two && !(_hist[(int) EValue.Two] < _nbCardsMax);
            // A value is offered only if the copies of it plus the Twos in hand can make up the
            // required count.
            return _hist[value] + _hist[(int) EValue.Two] >= _nbCardsMax && IsValidNormalFollow(value);
        }

        //check if a card is playable when it's a normal following
        private bool IsValidNormalFollow(int value)
        {
            if (Skipping)
                return value == _refValue || value == (int) EValue.Two;
            if (_ascending) 
                return value >= _refValue || value == (int) EValue.Two;
            // Descending: an Ace can follow only an Ace; otherwise any non-Ace equal or lower, or
            // a Two.
            return _refValue == (int) EValue.Ace || value != (int) EValue.Ace && (value <= _refValue || value == (int) EValue.Two);
        }
        
        //add a card to the hand
        public IEnumerator AddCard (Sprite sprite , int value, int id)
        {
            // The delay staggers cards arriving in the hand; Reset stops pending additions through
            // StopAllCoroutines.
            yield return new WaitForSeconds(.6f);
            InteractiveCard newCard = Instantiate(_template, _handObject.transform);
            newCard.Init(sprite , value , id);
            newCard.Toggle_Hide(IsHandHidden());
            _cards.Add(newCard);
            // _hist counts cards per value and is indexed by card value, so values must lie in the
            // range 0 to 13.
            _hist[value] += 1;
            UpdateAll();
        }

        
        //play cards (after clicking `confirm`)
        public List<int> PlayCards()
        {
            //remove cards in middle from hand
            foreach (var id in _middle)
            {
                // Each removal shifts later indices, so the index is looked up again by id every
                // time.
                RemoveCard(_cards.FindIndex(x => x.Id == id));
            }
            // Returns the live _middle list itself; it is not cleared here, so it is only valid
            // until the next Clear or PlaceMiddle call.
            return _middle;
        }


        //return cards in middle to hand
        public void ReplaceMiddle()
        {
            if(_middle.Count != 0)
            {
                foreach (var id in _middle.ToArray())
                {
                    // Cards the player placed are sent back by id first, then any card still
                    // reporting IsInMiddle is returned until none remain.
                    _cards.Find(x => x.Id == id).ReturnCard();
                    RemoveMiddle(id);
                }
            }

            int i = _cards.FindIndex(x => x.IsInMiddle());
            while (i != -1)
            {
                _cards[i].ReturnCard();
                i = _cards.FindIndex(x => x.IsInMiddle());
            }
        }
        
        
        //remove a card from hand
        public void RemoveCard(int i)
        {
            Destroy(_cards[i].gameObject);
            // The value is read after Destroy, which is allowed because Unity destroys objects at
            // the end of the frame.
            _hist[_cards[i].Value] -= 1;
            _cards.RemoveAt(i);
            UpdateAll();
        }

        
        //update size, position and scale of hands and cards
        private void UpdateAll()
        {
            // With no cards the size, gap and positions are left unchanged, so an emptied hand
            // keeps its last layout.
            if (_cards.Count == 0)
                return;
            // Hand width grows by DeltaX per extra card: 5 cards give 150 + 4*42 = 318, and 17
            // cards give 822, the most that fits within MaxSize 824.
            float size = MinSize + (_cards.Count - 1) * DeltaX;
            
            //update the size of the hand if resized
            if (size > MaxSize)
            {
                // Once the hand would exceed MaxSize it is shrunk to fit: 20 cards give 948, so
                // the scale is 824/948 ≈ 0.87 and the width becomes 824.
                _scale = MaxSize / size;
                size *= _scale;
                foreach (var card in _cards)
                {
                    // Cards shrink by only half as much as the spacing, (1 + 0.87) / 2 ≈ 0.93, so
                    // they overlap more rather than becoming hard to read.
                    card.transform.localScale = new Vector2((1f + _scale) / 2 , (1f + _scale) / 2);
                }
            }
            else if (_scale != 1)
            {
                // Back within MaxSize: the full scale and gap return.
                _scale = 1;
                foreach (var card in _cards)
                    card.transform.localScale = Vector3.one;
            }
            _handObject.sizeDelta = new Vector2(size, HandHeight);
            
            //update cards of hand
            _totalSize = GetGap() * (_cards.Count - 1);
            // A single card gets a zero step so it sits centered at _start = 0 with no division by
            // zero.
            _delta = _cards.Count == 1 ? 0 : _totalSize / (_cards.Count - 1);
            _start = -_totalSize / 2;
            for (int i = 0; i < _cards.Count; i++)
                _cards[i].UpdatePos(new Vector2(_start + _delta * i, 0) , i);
        }

        
        //update postion of cards in a specified range
        public void UpdateCards(int rEnd , int rStart = 0)
        {
            if (_cards.Count == 0)
                return;
            for (int i = rStart; i <= rEnd; i++)
            {
                _cards[i].UpdatePos(new Vector2(_start + _delta * i, 0) , i);
            }
        }
        
        //move card to specified index
        public void MoveCard(float newX , int curIndex)
        {
            // Converts a dragged x position to a slot index using the same _start and _delta as
            // the layout; the extra _delta offsets the result by one slot, which the decrement
            // below takes back when moving right.
            int newIndex = (int) ((newX - _start + _delta) / _delta);
            if (newIndex > curIndex)
                newIndex--;
            //check if new index is in valid range
            if (newIndex < 0)
                newIndex = 0;
            else if (newIndex >= _cards.Count)
                newIndex = _cards.Count - 1;
            if (newIndex == curIndex)
                return;
            bool up = newIndex > curIndex;
            // When moving right the insert goes one past the target, so after the old entry is
            // removed the card ends up at newIndex; when moving left the removal index is shifted
            // by one because the insert pushed the old entry along.
            _cards.Insert(newIndex + (up ? 1 : 0) , _cards[curIndex]);
            _cards.RemoveAt(curIndex + (up ? 0 : 1));
            // The moved card takes the screen x of the neighbour it displaced, and only the cards
            // between the old and new index are laid out again.
            _cards[newIndex].ChangePos(new Vector2(_cards[newIndex + (up ? -1 : 1)].transform.position.x , 0) , newIndex);
            UpdateCards(up ? newIndex - 1 : curIndex , up ? curIndex : newIndex + 1);
        }

        
        //show or hide hand (when canvas toggle is pressed)
        public void OnClick_ToggleHand(bool state)
        {
            _hideButton.SetActive(!state);
            _showButton.SetActive(state);
            _handImage.enabled = !state;
            foreach (var card in _cards)
            {
                card.Toggle_Hide(state);
            }
        }


        public bool GiveCards(PRank rank , bool moreRanks)
        {
            if (rank == PRank.Neutral)
                return true;
            _middleIndicator.SetActive(true);
            if (rank > PRank.Neutral)
            {
                // Higher ranks must hand over their best cards: the count is rank - 4, plus one
                // when moreRanks is set. These are placed automatically and the method returns
                // true.
                PlaceMiddleBestCards((int)rank - 4 + (moreRanks ? 1 : 0));
                return true;
            }
            _givingCards = true;
            // Lower ranks choose their own cards to hand over: the count is 3 - rank, minus one
            // when moreRanks is not set.
            _nbCardsMax = 3 - (int)rank - (moreRanks ? 0 : 1);
            UpdatePlayable();
            _isSleeping = false;
            return false;
        }


        //method to put middle when president or rank higher
        private void PlaceMiddleBestCards(int nbCards)
        {
            _nbCardsMax = nbCards;
            GetCards(ref nbCards, (int) EValue.Two);
            GetCards(ref nbCards, (int) EValue.Ace);
            // After Twos and Aces the search walks down from King until enough cards are taken; it
            // does not stop if the hand runs out of cards first.
            int i = (int) EValue.King;
            while (nbCards > 0)
            {
                GetCards(ref nbCards, i);
                i--;
            }
        }

        private void GetCards(ref int nbCards, int value)
        {
            if(nbCards <= 0)
                return;
            List<InteractiveCard> cards = _cards.FindAll(x => x.Value == value);
            for(var i = 0; i < nbCards && i < cards.Count; i++)
            {
                _middle.Add(cards[i].Id);
                float delta = 70 * _hand.localScale.x;
                // Selected cards are spread 70 units apart (scaled) and centred over the hand,
                // using the overall total _nbCardsMax together with how many cards are still
                // needed.
                cards[i].transform.position = _hand.transform.position + new Vector3(delta * (_nbCardsMax - 1) / 2 - (nbCards - 1 - i) * delta, 0 , 0);
                cards[i].Untouchable = true;
            }
            // Subtracts every copy found, even ones not taken, so nbCards can go negative; the
            // loops above stop on <= 0.
            nbCards -= cards.Count;
        }
        
        public void OnClick_GiveCards()
        {
            _givingCards = false;
            _nbCardsMax = 0;
            _giveButton.SetActive(false);
            foreach (int id in _middle)
            {
                // Cards being handed over are locked so they cannot be dragged back.
                _cards.Find(x => x.Id == id).Untouchable = true;
            }
        }
        public void NewGame()
        {
            _newGame.SetActive(true);
        }

        public void OnClick_OpenConsole()
        {
            _consoleObject.SetActive(true);
            _openConsole.SetActive(false);
        }

        public void OnClick_CloseConsole()
        {
            _consoleObject.SetActive(false);
            _openConsole.SetActive(true);
        }

        public void OnClick_OpenEmotes()
        {
            Emotes.SetActive(true);
            OpenEmotes.SetActive(false);
        }

        public void OnClick_CloseEmote()
        {
            Emotes.SetActive(false);
            OpenEmotes.SetActive(true);
        }
    }
}
