/*
 * Stand-in for Unity's UI Toolkit (UnityEngine.UIElements), which doesn't run here. It holds only
 * what the panel uses, with Unity's names: a tree of elements, their inline style and layout, and
 * callbacks for events. Nothing is drawn. SendEvent hands an event to the element's own callbacks
 * (there is no bubbling), and the events' settable fields let the start and the tests play a
 * click, a double-click or a key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum Position
    {
        Relative,
        Absolute
    }

    public enum FlexDirection
    {
        Column,
        Row
    }

    public struct Length
    {
        public float value;
    }

    public struct StyleLength
    {
        public Length value;

        public static implicit operator StyleLength(float v) => new StyleLength { value = new Length { value = v } };
    }

    public struct StyleEnum<T> where T : struct
    {
        public T value;

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T> { value = v };
    }

    public class IStyle
    {
        public StyleEnum<Position> position { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleLength top { get; set; }
        public StyleLength right { get; set; }
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
    }

    public class ClickEvent : EventBase<ClickEvent>
    {
        public int clickCount { get; set; } = 1;
    }

    public class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public KeyCode keyCode { get; set; }
    }

    public class FocusOutEvent : EventBase<FocusOutEvent>
    {
    }

    public class VisualElement
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<Delegate> _callbacks = new List<Delegate>();

        public string name { get; set; }
        public string tooltip { get; set; }
        public IStyle style { get; } = new IStyle();
        public VisualElement parent { get; private set; }

        /// <summary>
        /// Set by the game's stand-in here, where no layout engine computes it.
        /// </summary>
        public Rect layout { get; set; }

        public Rect worldBound => parent == null ? layout
            : new Rect(parent.worldBound.x + layout.x, parent.worldBound.y + layout.y, layout.width, layout.height);

        public void Add(VisualElement child) => Insert(_children.Count, child);

        public void Insert(int index, VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            _children.Insert(Math.Min(index, _children.Count), child);
        }

        public void RemoveFromHierarchy()
        {
            parent?._children.Remove(this);
            parent = null;
        }

        public IEnumerable<VisualElement> Children() => _children;

        /// <summary>
        /// The first element of this tree, itself included, with that name.
        /// </summary>
        public VisualElement Q(string name)
        {
            return this.name == name ? this : _children.Select(c => c.Q(name)).FirstOrDefault(e => e != null);
        }

        public void Focus()
        {
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            _callbacks.Add(callback);
        }

        public void SendEvent(EventBase e)
        {
            foreach (Delegate callback in _callbacks.ToList())
                if (callback.GetType().GetGenericArguments()[0] == e.GetType())
                    callback.DynamicInvoke(e);
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label(string text)
        {
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button(Action clickEvent)
        {
            clicked += clickEvent;
            RegisterCallback<ClickEvent>(e => clicked?.Invoke());
        }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    public class TextField : VisualElement
    {
        public string value { get; set; }
    }
}
