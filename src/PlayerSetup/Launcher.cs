using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PlayerSetup
{
    /// <summary>
    /// Scene 0: the player types a nickname and a room name and picks a table. The table's scene opens while
    /// the room is being joined or created, so that the table receives OnJoinedRoom.
    /// </summary>
    public class Launcher : MonoBehaviourPunCallbacks
    {
        [SerializeField] private TMP_InputField _nickname;
        [SerializeField] private TMP_InputField _room;

        private string _table;

        /// <summary>The table is the name of its scene: Poker or President.</summary>
        public void OnClick_Join(string table)
        {
            _table = table;
            PhotonNetwork.NickName = _nickname.text;

            if (PhotonNetwork.IsConnected)
            {
                OnConnectedToMaster();
            }
            else
            {
                PhotonNetwork.ConnectUsingSettings();
            }
        }

        public override void OnConnectedToMaster()
        {
            if (_table == null)
            {
                return;
            }

            PhotonNetwork.JoinOrCreateRoom(_room.text, null, null);
            SceneManager.LoadScene(_table);
        }
    }
}
