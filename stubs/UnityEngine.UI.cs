// Stand-in for Unity UI (UnityEngine.UI): buttons with their click event and a slider, as state.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : MonoBehaviour
    {
        public float minValue, maxValue = 1f;
        float valueField;
        public float value { get => valueField; set => valueField = Mathf.Clamp(value, minValue, maxValue); }
    }
}
