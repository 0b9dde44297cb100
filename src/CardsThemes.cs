/*
 * Holds two card sprite sets assigned in the inspector; GetTheme returns the second set for 1 and
 * the regular set for 0 or any other index.
 */
using UnityEngine;

namespace Card_Games
{
    [CreateAssetMenu]
    public class CardsThemes : ScriptableObject
    {
        [SerializeField] private Sprite[] _cardsRegular;
        [SerializeField] private Sprite[] _cardsDragonsDen;
        
        public Sprite[] GetTheme(int theme)
        {
            switch (theme)
            {
                case 0 : return _cardsRegular;
                case 1 : return _cardsDragonsDen;
                default: return _cardsRegular;
            }
        }
    }
}
