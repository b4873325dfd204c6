// Stand-in for Unity's UnityEngine.EventSystems (EventSystem, event data, handler interfaces,
// UIBehaviour); the engine is not available here. Events are delivered by Engine.Click and friends
// (EngineUI.cs) the way Unity's input module delivers them.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();
        internal static int pointerOverUI;
        private GameObject _selected;
        private bool _selecting;

        // The first enabled EventSystem in the scene, or null (prefab assets never register).
        public static EventSystem current
        {
            get
            {
                Systems.RemoveAll(s => s == null);
                return Systems.Count > 0 ? Systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject => _selected ? _selected : null;

        // True while Engine.Click/PointerDown/PointerClick/Type deliver a pointer event to the UI.
        public bool IsPointerOverGameObject() => pointerOverUI > 0;

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _selected)
            {
                return;
            }
            _selecting = true;
            UIEvents.Execute<IDeselectHandler>(_selected, h => h.OnDeselect(pointer));
            _selected = selected;
            UIEvents.Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            _selecting = false;
        }

        protected override void OnEnable()
        {
            Systems.Add(this);
        }

        protected override void OnDisable()
        {
            Systems.Remove(this);
        }
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public int clickCount { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    // Unity's ExecuteEvents rules: a component gets an event if it implements the handler and, when it
    // is a Behaviour, is active and enabled; a hierarchy event goes to the nearest such object upwards.
    // A handler's exception is logged and the event goes on.
    internal static class UIEvents
    {
        private static bool Eligible<T>(Component c) => c is T && (c is not Behaviour b || b.isActiveAndEnabled);

        public static bool Execute<T>(GameObject target, Action<T> call)
        {
            if (target == null)
            {
                return false;
            }
            var any = false;
            foreach (var c in target.GetComponents<Component>())
            {
                if (Eligible<T>(c))
                {
                    try
                    {
                        call((T)(object)c);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    any = true;
                }
            }
            return any;
        }

        public static GameObject GetHandler<T>(GameObject start)
        {
            for (var t = start ? start.transform : null; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    if (Eligible<T>(c))
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject start, Action<T> call)
        {
            var handler = GetHandler<T>(start);
            Execute(handler, call);
            return handler;
        }
    }
}
