/*
 * A hand card on the President UI canvas that the player drags to reorder the hand or drops in the
 * middle to play. It works with the parent InteractiveCardCanvas: dragging calls MoveCard,
 * dropping calls PlaceMiddle or RemoveMiddle and UpdateCards, and the canvas sets the card's slot
 * through UpdatePos or ChangePos. _startIndex holds that slot as a sibling index and _idlePos its
 * resting screen position.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Card_Games.President
{
    public class InteractiveCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        private Image                 _image;
        private InteractiveCardCanvas _canvas;

        private RectTransform _handObject;

        public int  Id;
        public int  Value;
        private bool _playable;
        private bool _inMiddle;

        public bool Untouchable;

        private float _enlargedScale;
        
        private int     _startIndex;
        private Vector2 _idlePos;

        private const float MaxMoveTime     = 0.2f;
        private       float _startTime;
        private       float _currentTime;
        private       Coroutine _current;

        private void Awake()
        {
            // Init repeats these lookups because it can run before Awake, as for an object still
            // inactive; whichever runs first does the work.
            if (_image != null)
                return;

            _canvas = GetComponentInParent<InteractiveCardCanvas>();
            _image  = GetComponent<Image>();

            _handObject = _canvas.GetHandObject();
        }

        public void Init(Sprite sprite, int value, int id)
        {
            if (_image == null)
            {
                _canvas = GetComponentInParent<InteractiveCardCanvas>();
                _image = GetComponent<Image>();

                _handObject = _canvas.GetHandObject();
            }
            _image.sprite = sprite;
            Id            = id;
            Value         = value;

            transform.localPosition = new Vector2(0, 100);
        }

        public bool IsInMiddle() => _inMiddle;

        public void OnPointerEnter(PointerEventData eventData)
        {
            transform.localScale *= 1.25f;
            _enlargedScale = transform.localScale.x;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // 1.25 times 0.8 is 1, so this undoes the enlargement, but only while the scale still
            // matches what OnPointerEnter set.
            if (Mathf.Abs(transform.localScale.x - _enlargedScale) < 0.001f)
                transform.localScale *= 0.8f;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Untouchable)
                return;
            
            var myPos = (Vector2)Input.mousePosition;
            transform.position = myPos;

            // Reordering is considered only with the pointer between 0 and the hand height, and
            // more than half a card gap sideways from the resting spot, e.g. beyond 30 pixels for
            // a gap of 60.
            if (!(myPos.y < _canvas.GetTrueHandHeight()) || myPos.y < 0)
                return;

            if (Mathf.Abs(myPos.x - _idlePos.x) > _canvas.GetGap() / 2)
                _canvas.MoveCard(transform.localPosition.x, _startIndex);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (Untouchable)
                return;
            
            _startIndex = transform.GetSiblingIndex();
            // An index past the end makes the card the last sibling, so it draws over the hand
            // while dragged; _startIndex restores it afterwards.
            transform.SetSiblingIndex(100);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (Untouchable)
                return;
            
            // Only a playable card dropped in the middle area is placed, and only once; any other
            // drop takes it out of the middle if it was there and settles it back into its slot.
            if (_playable && _canvas.IsInMiddle())
            {
                if (!_inMiddle)
                {
                    _canvas.PlaceMiddle(Id, Value);
                    _inMiddle = true;
                }
            }
            else
            {
                if (_inMiddle)
                {
                    _inMiddle = false;
                    _canvas.RemoveMiddle(Id);
                    // Back in the hand it takes on the hand's current hidden state, which it
                    // ignored while in the middle.
                    Toggle_Hide(_canvas.IsHandHidden());
                }
                _canvas.UpdateCards(_startIndex, _startIndex);
            }

            transform.SetSiblingIndex(_startIndex);
        }

        public void ReturnCard()
        {
            _inMiddle = false;
            Toggle_Hide(_canvas.IsHandHidden());
            _canvas.UpdateCards(_startIndex, _startIndex);
            transform.SetSiblingIndex(_startIndex);
        }

        public void ChangePos(Vector2 newPos, int newSiblingPos)
        {
            if (Untouchable)
                return;
            
            _idlePos    = newPos;
            _startIndex = newSiblingPos;
        }

        public void UpdatePos(Vector2 newPos, int newSiblingPos)
        {
            if (Untouchable)
                return;

            if (_inMiddle)
                return;

            // _idlePos gets the target at once so drag checks use the new slot during the
            // animation; a card in the middle keeps its place.
            _idlePos = (Vector2)_handObject.transform.position + newPos;

            if (_current != null)
                StopCoroutine(_current);
            _current = StartCoroutine(UpdatePosRoutine(newPos));
            
            _startIndex = newSiblingPos;
        }

        private IEnumerator UpdatePosRoutine(Vector2 newPos)
        {
            _startTime = Time.time;

            var curPos = (Vector2)transform.localPosition;
            
            // Lerp clamps at 1, so the card lands exactly on newPos after 0.2 s and the loop ends.
            while ((Vector2)transform.localPosition != newPos)
            {
                transform.localPosition = Vector2.Lerp(curPos, newPos, (Time.time - _startTime) / MaxMoveTime);
                yield return new WaitForSeconds(Time.deltaTime);
            }
            
            _idlePos = transform.position;
        }

        public void Playable(bool state)
        {
            _playable     = state;
            _image.color = state ? new Color(1, 1, 1) : new Color(0.3f, 0.3f, 0.3f);
        }

        public void Toggle_Hide(bool state)
        {
            if (_inMiddle)
                return;
            _image.enabled = !state;
        }
    }
}
