/*
 * Drives the in-game overlay by switching GameObjects on and off: the options menu with its button
 * list, rules, game options, music and exit panels, plus a cheat sheet and a leave or quit
 * confirmation. The options menu and cheat sheet share one dimming background, and each locks the
 * other's button while open. Dark mode is read from and saved to PlayerPrefs under "DarkMode" and
 * applied by recolouring a fixed set of backgrounds and labels. Leaving goes through Photon,
 * either leaving the room or disconnecting and quitting.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Card_Games
{
    public class OptionsCanvas : MonoBehaviour
    {
        [SerializeField] private GameObject _background;
        [SerializeField] private GameObject _optionsCanvas;
        [SerializeField] private GameObject _buttonsCanvas;
        [SerializeField] private GameObject _rulesCanvas;
        [SerializeField] private GameObject _gameOptionsCanvas;
        [SerializeField] private GameObject _musicOptionsCanvas;
        [SerializeField] private GameObject _musicOptions;
        [SerializeField] private GameObject _noMusic;
        [SerializeField] private GameObject _exitCanvas;
        [SerializeField] private GameObject _cheatSheet;

        [SerializeField] private Button _optionsButton;
        [SerializeField] private Button _cheatSheetButton;
        [SerializeField] private Button _leaveButton;
        [SerializeField] private Button _exitButton;

        [SerializeField] private RawImage _gameBackground;
        [SerializeField] private RawImage _firstBackground;
        [SerializeField] private RawImage _secondBackground;

        [SerializeField] private GameObject _leaveBackground;
        [SerializeField] private TMP_Text _leaveText;
        /// <summary>
        /// True when the pending confirmation is for quitting the application, false for leaving
        /// the room; set by OnClick_CheckExit and read by OnClick_Leave.
        /// </summary>
        private                  bool     _exitState;

        [SerializeField] private Toggle _darkModeToggle;
        [SerializeField] private TMP_Text _darkModeText;

        [SerializeField] private TMP_Text _volumeText;
        [SerializeField] private TMP_Text _sfxText;
        [SerializeField] private TMP_Dropdown _musicList;
        [SerializeField] private TMP_Text _musicVolumeText;

        [SerializeField] private TMP_Text _noSong1;
        [SerializeField] private TMP_Text _noSong2;

        [SerializeField] private TMP_Text _modesText;

        private bool _isDark;

        private void Start()
        {
            // The music controls replace the no-music message only when the dropdown holds at
            // least one song.
            if (_musicList.options.Count != 0)
            {
                _musicOptions.SetActive(true);
                _noMusic.SetActive(false);
            }

            // A missing key reads as 0, so a first run starts in light mode; DarkMode is then
            // called directly so the colours match the saved setting.
            _isDark = PlayerPrefs.GetInt("DarkMode", 0) == 1;
            _darkModeToggle.isOn = _isDark;
            DarkMode();
        }

        private void Update()
        {
            // Escape stands for the options button, which is disabled while the cheat sheet is open.
            if (Input.GetKeyDown(KeyCode.Escape) && _optionsButton.interactable)
                OnClick_ToggleOptions();
        }

        public void OnClick_ToggleOptions()
        {
            _background.SetActive(!_background.activeSelf);
            _optionsCanvas.SetActive(!_optionsCanvas.activeSelf);

            // The cheat sheet button may be unassigned; when present it is locked while options
            // are open and unlocked when they close.
            if (_cheatSheetButton)
                _cheatSheetButton.interactable = !_cheatSheetButton.interactable;
            
            // Every sub-panel is reset to the button list, so reopening the menu never resumes
            // inside rules, game options, exit or music.
            _rulesCanvas.SetActive(false);
            _gameOptionsCanvas.SetActive(false);
            _exitCanvas.SetActive(false);
            _musicOptionsCanvas.SetActive(false);
            _buttonsCanvas.SetActive(true);
        }

        public void OnClick_ToggleCheatSheet()
        {
            _background.SetActive(!_background.activeSelf);
            if (_cheatSheet)
                _cheatSheet.SetActive(!_cheatSheet.activeSelf);

            _optionsButton.interactable = !_optionsButton.interactable;
        }

        public void OnToggle_DarkMode()
        {
            _isDark = _darkModeToggle.isOn;
            PlayerPrefs.SetInt("DarkMode", _isDark ? 1 : 0);
            DarkMode();
        }

        private void DarkMode()
        {
            // Both branches must colour the same elements; one left out of a branch keeps whatever
            // colour the other mode gave it.
            if (_isDark)
            {
                _gameBackground.color = new Color(0.17244f, 0.184f, 0.2f);
                _firstBackground.color = new Color(0.137f, 0.153f, 0.165f, 0.835f);
                _secondBackground.color = new Color(0.265f, 0.322f, 0.358f, 1);
                _darkModeText.color = new Color(1, 1, 1, 1);
                _volumeText.color = new Color(1, 1, 1, 1);
                _sfxText.color = new Color(1, 1, 1, 1);
                _musicVolumeText.color = new Color(1, 1, 1, 1);
                _noSong1.color = new Color(1, 1, 1, 1);
                _noSong2.color = new Color(1, 1, 1, 1);
                _modesText.color = new Color(1, 1, 1, 1);
                return;
            }
            
            _gameBackground.color = new Color(0.766f, 0.77f, 0.693f, 1);
            _firstBackground.color = new Color(0.425f, 0.357f, 0.278f, 0.835f);
            _secondBackground.color = new Color(0.745f, 0.708f, 0.643f, 1);
            _darkModeText.color = new Color(0, 0, 0, 1);
            _volumeText.color = new Color(0, 0, 0, 1);
            _sfxText.color = new Color(0, 0, 0, 1);
            _musicVolumeText.color = new Color(0, 0, 0, 1);
            _noSong1.color = new Color(0, 0, 0, 1);
            _noSong2.color = new Color(0, 0, 0, 1);
            _modesText.color = new Color(0, 0, 0, 1);
        }

        public void OnClick_CheckExit(bool state)
        {
            _leaveBackground.SetActive(true);
            _exitState = state;
            // For example, state true yields "Are you sure you want to close the game?".
            _leaveText.text = "Are you sure you want to " + (state ? "close the game?" : "leave the room?");
        }

        public void OnClick_GoBack()
        {
            _leaveBackground.SetActive(false);
        }

        public void OnClick_Leave()
        {
            if (_exitState)
            {
                // Both buttons are disabled before the network call so a second click cannot send
                // another disconnect or leave.
                _leaveButton.interactable = false;
                _exitButton.interactable = false;
                PhotonNetwork.Disconnect();
                // Application.Quit has no effect in the editor, so there only the disconnect
                // happens.
                Application.Quit();
            }
            else
            {
                _leaveButton.interactable = false;
                _exitButton.interactable = false;
                PhotonNetwork.LeaveRoom();
            }
        }

        public void OnClick_ShowMusicMenu()
        {
            _gameOptionsCanvas.SetActive(false);
            _musicOptionsCanvas.SetActive(true);
        }

        public void OnClick_ShowRules()
        {
            _buttonsCanvas.SetActive(false);
            _rulesCanvas.SetActive(true);
        }

        public void OnClick_HideRules()
        {
            _rulesCanvas.SetActive(false);
            _buttonsCanvas.SetActive(true);
        }

        public void OnClick_ShowGameOptions()
        {
            _buttonsCanvas.SetActive(false);
            _gameOptionsCanvas.SetActive(true);
        }

        public void OnClick_ShowExit()
        {
            _buttonsCanvas.SetActive(false);
            _exitCanvas.SetActive(true);
        }

        /// <summary>
        /// Back navigation by one level: from the button list it closes the whole menu, from music
        /// it returns to game options, and from rules, game options or exit it returns to the
        /// button list.
        /// </summary>
        public void OnClick_Return()
        {
            if (_buttonsCanvas.activeSelf)
                OnClick_ToggleOptions();
            else if (_musicOptionsCanvas.activeSelf)
            {
                _musicOptionsCanvas.SetActive(false);
                _gameOptionsCanvas.SetActive(true);
            }
            else
            {
                _rulesCanvas.SetActive(false);
                _gameOptionsCanvas.SetActive(false);
                _exitCanvas.SetActive(false);
                _buttonsCanvas.SetActive(true);
            }
        }
    }
}
