// Stand-in for Unity's UI and event system (UnityEngine.UI, UnityEngine.EventSystems) and for TextMeshPro
// (TMPro), which no registry serves: the members that the project calls. Nothing is drawn: the host prints
// what these hold. The event system's part (pointer and drag events) is played by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    using EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
    }

    /// <summary>Setting isOn to a new value calls onValueChanged, as in Unity; a click flips it.</summary>
    public class Toggle : Selectable
    {
        [SerializeField] private bool m_IsOn;
        public Action<bool> onValueChanged;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged?.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData) => isOn = !isOn;
    }
}

namespace TMPro
{
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }

    public class TMP_Dropdown : Selectable
    {
        public List<OptionData> options = new List<OptionData>();

        public class OptionData
        {
            public string text;

            public OptionData(string text) => this.text = text;
        }
    }
}
