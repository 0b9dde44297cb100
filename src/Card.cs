/*
 * A card sprite in the scene that slides between positions with a random sound, flips face up for
 * its owner and compares by Value. InitCard, Move and Remove each stop the move held in
 * _currentMove before starting a new MoveTo, so only one move drives position and rotation at a
 * time. Remove sends the card to _deckPos and destroys it there. A flip runs as its own coroutine
 * and can overlap a move.
 */
using System.Collections;
using UnityEngine;

namespace Card_Games
{
    public class Card : MonoBehaviour, System.IComparable
    {
        [SerializeField] private SpriteRenderer _sRenderer;
        [SerializeField] private AudioSource    _audio;
        public           ESuit                  Suit { get; set; }
        public           EValue                 Value { get; set; }

        private Sprite _cardFront;
        [SerializeField] private AudioClip[] _sounds;

        public bool IsOwner;
        public int Uid;

        private Vector2 _deckPos;

        public const float MaxMoveTime      = 0.75f;
        private const float MaxRevealTime   = 0.25f;
        private       float _startTime;
        private       float _currentTime;

        private Coroutine _currentMove;

        private IEnumerator MoveTo(Vector2 targetPos, float targetRot, bool destroy)
        {
            _startTime = Time.time;

            _audio.clip = _sounds[Random.Range(0, _sounds.Length)];
            _audio.Play();

            var curPos = (Vector2)transform.position;
            var curRot = transform.eulerAngles.z;

            // Unity reports eulerAngles.z in 0..360, so the target is shifted by a full turn to go
            // the short way: from 350 to 10, curRot - targetRot is 340, the target becomes 370 and
            // the card turns +20 degrees instead of -340.
            if (targetRot - curRot > 180)
                targetRot -= 360;
            else if (curRot - targetRot > 180)
                targetRot += 360;
                
            // Vector2.Lerp clamps its factor at 1, so after MaxMoveTime the position equals
            // targetPos and the loop ends; the rotation factor is not clamped, hence the snap
            // afterwards.
            while ((Vector2)transform.position != targetPos)
            {
                transform.position =
                    Vector2.Lerp(curPos, targetPos, (Time.time - _startTime) / MaxMoveTime);
                transform.eulerAngles = 
                    new Vector3(0, 0, curRot + (Time.time - _startTime) / MaxMoveTime * (targetRot - curRot));
                yield return new WaitForSeconds(Time.deltaTime);
            }

            transform.eulerAngles = new Vector3(0, 0, targetRot);
            if (destroy)
                Destroy(gameObject);
            else if (IsOwner)
                Reveal();

            _currentMove = null;
        }
            
        public static bool operator >(Card a, Card b) => a.Value > b.Value;

        public static bool operator <(Card a, Card b) => a.Value < b.Value;

        /// <summary>
        /// Orders higher values first: a lower Value returns 1 and sorts after the other card, e.g.
        /// 3 against 5 gives 1. The argument is cast straight to Card.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (Value == ((Card)obj).Value)
                return 0;
            return Value < ((Card)obj).Value ? 1 : -1;
        }

        /// <summary>
        /// The card starts at deckPos so it flies out from the deck; the sprite is only stored,
        /// shown later by Move with reveal or by the flip an owned card gets when the move ends.
        /// </summary>
        public void InitCard(Vector2 targetPos, int rotation, Sprite sprite, Vector2 deckPos, int uid)
        {
            _cardFront = sprite;
            _deckPos   = deckPos;

            transform.position = deckPos;
            Uid = uid;
            
            if (_currentMove != null)
                StopCoroutine(_currentMove);
            _currentMove = StartCoroutine(MoveTo(targetPos, rotation, false));
        }

        public Sprite GetSprite() => _cardFront;
        
        public void SetOrder(int order) => _sRenderer.sortingOrder = order;

        public void Move(Vector2 targetPos, int rotation, Vector2 deckPos, bool reveal)
        {
            if (reveal)
                _sRenderer.sprite = _cardFront;
            _deckPos = deckPos;
            
            if (_currentMove != null)
                StopCoroutine(_currentMove);
            _currentMove = StartCoroutine(MoveTo(targetPos, rotation, false));
        }

        public void Remove()
        {
            _audio.volume = _audio.volume / 2;
            if (_currentMove != null)
                StopCoroutine(_currentMove);
            // Each call halves the volume, then the card returns to its last deck position at
            // rotation 0 and is destroyed on arrival.
            _currentMove = StartCoroutine(MoveTo(_deckPos, 0, true));
        }

        public void UpdateDeck(Vector2 deckPos) => _deckPos = deckPos;

        public void Reveal()
        {
            StartCoroutine(RevealAnim());
        }

        private IEnumerator RevealAnim()
        {
            // Its own start time: a move started during the flip sets _startTime.
            var startTime = Time.time;
            _currentTime = startTime;
            
            do
            {
                // Each frame adds the angle for the time since the previous frame, 90 degrees per
                // MaxRevealTime, so this loop turns the card edge-on around Y.
                transform.Rotate(new Vector3(0, 90 * (Time.time - _currentTime) / MaxRevealTime, 0));
                _currentTime = Time.time;
                yield return new WaitForSeconds(Time.deltaTime);
            } while (Time.time - startTime < MaxRevealTime);

            _sRenderer.sprite = _cardFront;
            // Edge-on, the front sprite is swapped in and the card jumps 180 degrees, so the next
            // quarter turn ends near a full turn facing the camera instead of at 180.
            transform.Rotate(new Vector3(0, 180, 0));
            
            startTime    = Time.time;
            _currentTime = startTime;
            
            do
            {
                transform.Rotate(new Vector3(0, 90 * (Time.time - _currentTime) / MaxRevealTime, 0));
                _currentTime = Time.time;
                yield return new WaitForSeconds(Time.deltaTime);
            } while (Time.time - startTime < MaxRevealTime);

            // Per-frame steps can overshoot, so X and Y snap back to 0 while the Z tilt from
            // MoveTo is kept.
            transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z);
        }
    }
}
