// Stand-in for Unity UI (UnityEngine.UI): components that keep their state; nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new();
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class ToggleGroup : MonoBehaviour
    {
        /// <summary>Turns the group's other toggles (the children of its object) off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var other in GetComponentsInChildren<Toggle>())
            {
                if (other != toggle) other.isOn = false;
            }
        }
    }
}
