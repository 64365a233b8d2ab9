// Stand-in for Unity's UI and events and for TextMeshPro (not those packages): the members that src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        Action<T0> listeners;
        public void AddListener(Action<T0> call) => listeners += call;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : MonoBehaviour
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool value;

        public bool isOn
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        /// <summary>
        /// Setting text raises no event here, unlike TMP_InputField, which fires onValueChanged.
        /// </summary>
        public string text = "";
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public List<OptionData> options = new List<OptionData>();
        /// <summary>
        /// Setting value raises no event and refreshes nothing, unlike TMP_Dropdown, whose value
        /// setter fires onValueChanged.
        /// </summary>
        public int value;

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }
    }
}
