// Stand-in for UnityEngine.EventSystems.EventTrigger, its entries and callbacks, and the event data they receive.
// Nothing points at the screen here: host/ raises the pointer events by name.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter = 0
    }

    public class BaseEventData
    {
        internal BaseEventData() { }
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers
        {
            get => m_Delegates;
            set => m_Delegates = value;
        }

        /// <summary>
        /// Not a Unity API: the pointer entering this object, as the event system sends it to an active and
        /// enabled trigger: the callbacks of every PointerEnter entry run. Returns false when the trigger is
        /// inactive or disabled (nothing runs).
        /// </summary>
        public bool RaisePointerEnter()
        {
            if (!isActiveAndEnabled) return false;
            var data = new BaseEventData();
            foreach (Entry entry in m_Delegates.ToArray())
                if (entry.eventID == EventTriggerType.PointerEnter) entry.callback?.Invoke(data);
            return true;
        }
    }
}
