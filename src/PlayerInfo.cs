/*
 * Base for a player's panel: subclasses supply Init, Remove and ResetInfo, while this class
 * handles the turn border, hover shading and emotes. An emote shows in two layers: DisplayIcon
 * fades the EmoteObject frame in and out, and ShowEmote fades the _emote image inside it, both
 * timed from the shared _startTime.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Card_Games
{
    public abstract class PlayerInfo : MonoBehaviour
    {
        [SerializeField] protected TMP_Text Nickname;
        [SerializeField] protected GameObject WhiteBorder;
        [SerializeField] protected RawImage Background;
        [SerializeField] protected Image EmoteObject;

        [SerializeField] private Image _emote;

        private bool _displayingEmote;
        private bool _newEmote;
        
        private float _startTime;

        //--------------------------

        public abstract void Init(params object[] args);

        public abstract void Remove();

        public abstract void ResetInfo();

        public void ToggleTurnBorder(bool state) => WhiteBorder.SetActive(state);

        /// <summary>
        /// While an emote is on screen a new one only sets _newEmote; the running DisplayIcon picks
        /// it up and restarts the display window instead of stacking animations.
        /// </summary>
        public void DisplayEmote(Sprite emote)
        {
            _emote.sprite = emote;
            _newEmote = true;
            if (!_displayingEmote)
                StartCoroutine(DisplayIcon());
        }

        private IEnumerator DisplayIcon()
        {
            _displayingEmote = true;
            _startTime = Time.time;
            Coroutine theEmote = null;
            
            EmoteObject.color = new Color(1, 1, 1, 0);
                
            // Alpha is four times the elapsed time, e.g. 0.1 s gives 0.4, reaching 1 at 0.25 s.
            while (Time.time - _startTime < 0.25f)
            {
                EmoteObject.color = new Color(1, 1, 1, (Time.time - _startTime) * 4);
                yield return new WaitForSeconds(Time.deltaTime);
            }

            _startTime = Time.time;
            while (Time.time - _startTime < 1.5f)
            {
                if (_newEmote)
                {
                    _newEmote = false;
                    // Each new emote resets the clock, so the frame stays up 1.5 s after the
                    // latest one; the reset also restarts ShowEmote's timeline.
                    _startTime = Time.time;

                    _emote.color = new Color(1, 1, 1, 0);
                    
                    if (theEmote != null)
                        StopCoroutine(theEmote);
                    theEmote = StartCoroutine(ShowEmote());
                }
                
                yield return new WaitForSeconds(Time.deltaTime);
            }
            
            while (Time.time - _startTime < 1.75f)
            {
                // An emote arriving during the fade-out starts a fresh DisplayIcon;
                // _displayingEmote stays true, so DisplayEmote does not start a second one.
                if (_newEmote)
                {
                    StartCoroutine(DisplayIcon());
                    yield break;
                }

                EmoteObject.color = new Color(1, 1, 1, 1 - (Time.time - _startTime - 1.5f) * 4);
                yield return new WaitForSeconds(Time.deltaTime);
            }
            
            EmoteObject.color = new Color(1, 1, 1, 0);
            _displayingEmote = false;
        }

        private IEnumerator ShowEmote()
        {
            while (Time.time - _startTime < 0.25f)
            {
                _emote.color = new Color(1, 1, 1, (Time.time - _startTime) * 4);
                yield return new WaitForSeconds(Time.deltaTime);
            }

            yield return new WaitForSeconds(1);

            // Fades between 1.25 s and 1.5 s, e.g. 1.4 s gives alpha 0.4, so the emote is gone
            // just as the frame starts fading at 1.5 s.
            while (Time.time - _startTime < 1.5f)
            {
                _emote.color = new Color(1, 1, 1, 1 - (Time.time - _startTime - 1.25f) * 4);
                yield return new WaitForSeconds(Time.deltaTime);
            }
            
            _emote.color = new Color(1, 1, 1, 0);
        }
        
        //--------------------------

        public void OnMouseEnter() => Background.color = new Color(0, 0, 0, 1);

        public void OnMouseExit() => Background.color = new Color(0, 0, 0, 0.75f);
    }
}
