// Stand-in for Unity's UGUI buttons and UnityEvents (not UGUI): onClick is a plain list of listeners, invoked by whoever clicks.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> _listeners;

        private List<UnityAction> Listeners => _listeners ??= new List<UnityAction>();

        /// <summary>
        /// Unity's UnityEvent also has RemoveListener, RemoveAllListeners and serialized persistent
        /// calls; this stub keeps runtime listeners only.
        /// </summary>
        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in Listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        public virtual bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return interactable;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick ??= new ButtonClickedEvent();
            set => _onClick = value;
        }
    }
}
