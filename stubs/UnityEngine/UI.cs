// A plain stand-in for UnityEngine.UI: the widgets keep their state and draw nothing.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        /// <summary>
        /// Select does nothing in this stub, whereas Unity's Selectable makes the current
        /// EventSystem select this object.
        /// </summary>
        public virtual void Select()
        {
        }
    }

    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool value;

        public bool isOn
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}
