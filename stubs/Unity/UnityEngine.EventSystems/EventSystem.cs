// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): only EventSystem.current, the active one
// (there is no input module; the host hands pointer events to handlers through ExecuteEvents).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        public static EventSystem current => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
