using Photon.Pun;
using TMPro;
using UnityEngine;
using Utilities;

namespace Card_Games.Poker
{
    /// <summary>
    /// The player's bid controls: the bid goes from a call up to all the player's tokens, a raise being at
    /// least LastBid, by the bid step.
    /// </summary>
    public class InputCanvas : MonoBehaviour
    {
        [SerializeField] private GameObject _bidPanel;
        [SerializeField] private TMP_Text _bidText;
        [SerializeField] private GameObject _newGame;
        public GameObject MasterConsole;

        /// <summary>The smallest raise.</summary>
        public int LastBid;

        private int _bidStep;
        private int _bid;
        private int _minBid;
        private int _maxBid;

        private void Start()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                MasterConsole.SetActive(true);
            }
        }

        public void SetBidStep(int step) => _bidStep = step;

        public void SetTurn(bool state) => _bidPanel.SetActive(state);

        /// <summary>From a call, the current bid less what the player paid this round, to all the player's tokens.</summary>
        public void SetBidLimits(int currentBid, PokerPlayer player)
        {
            _minBid = currentBid - player.Paid;
            _maxBid = player.Tokens;
            SetBid(_minBid);
        }

        public void OnClick_Raise() => SetBid(_bid == _minBid ? _minBid + LastBid : _bid + _bidStep);

        public void OnClick_Lower() => SetBid(_bid - _bidStep < _minBid + LastBid ? _minBid : _bid - _bidStep);

        private void SetBid(int bid)
        {
            _bid = Mathf.Clamp(bid, _minBid, _maxBid);
            _bidText.text = FormatNum.Format((uint) _bid);
        }

        public int GetBid() => _bid;

        public void NewGame() => _newGame.SetActive(true);

        public void SwitchBack() => _newGame.SetActive(false);

        public void ResetInput()
        {
            SetTurn(false);
            SwitchBack();
        }
    }
}
