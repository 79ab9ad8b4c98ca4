// Replacement for the Neoforce Controls GUI library, written for this game.
// Control is the base of every widget: position, size, text, children and mouse events.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TomShane.Neoforce.Controls
{
    public class EventArgs : System.EventArgs { }

    public class MouseEventArgs : EventArgs { }

    public class WindowClosedEventArgs : EventArgs { }

    public delegate void EventHandler(object sender, EventArgs e);

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void WindowClosedEventHandler(object sender, WindowClosedEventArgs e);

    // Text shown near the mouse while it rests on the control that owns it.
    public class ToolTip
    {
        public ToolTip(Manager manager) { }

        public string Text { get; set; } = "";
    }

    public class Control
    {
        protected readonly Manager manager;
        private readonly List<Control> children = new List<Control>();
        private int left, top;

        public Control(Manager manager)
        {
            this.manager = manager;
            ToolTip = new ToolTip(manager);
            Width = 100;
            Height = manager.LineHeight + 6;
        }

        public string Text { get; set; } = "";
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        // A passive control takes no mouse input itself; its children still may.
        public bool Passive { get; set; }
        public ToolTip ToolTip { get; set; }

        public int Left
        {
            get { return left; }
            set { left = value; Placed = true; }
        }

        public int Top
        {
            get { return top; }
            set { top = value; Placed = true; }
        }

        public bool Focused
        {
            get { return manager.FocusedControl == this; }
            set
            {
                if (value) manager.FocusedControl = this;
                else if (manager.FocusedControl == this) manager.FocusedControl = null;
            }
        }

        public event EventHandler Click;
        public event MouseEventHandler MousePress;

        // Nothing to prepare: controls are ready once constructed.
        public virtual void Init() { }

        // Adds a child placed relative to this control's client area.
        public void Add(Control child)
        {
            if (child == null || children.Contains(child)) return;
            if (child.Parent != null) child.Parent.children.Remove(child);
            child.Parent = this;
            children.Add(child);
        }

        internal Control Parent { get; private set; }
        internal bool Placed { get; private set; }
        internal IReadOnlyList<Control> Children { get { return children; } }

        // Shown when it and all its parents are visible.
        internal bool Shown { get { return Visible && (Parent == null || Parent.Shown); } }

        internal Point Origin
        {
            get
            {
                if (Parent == null) return new Point(Left, Top);
                Point o = Parent.ClientOrigin;
                return new Point(o.X + Left, o.Y + Top);
            }
        }

        internal virtual Point ClientOrigin { get { return Origin; } }

        internal virtual Rectangle Bounds
        {
            get
            {
                Point o = Origin;
                return new Rectangle(o.X, o.Y, Width, Height);
            }
        }

        // The topmost control under p that takes input: children before their parent, later before earlier.
        internal Control FindAt(Point p)
        {
            if (!Visible || !Enabled) return null;
            for (int i = children.Count - 1; i >= 0; i--)
            {
                Control hit = children[i].FindAt(p);
                if (hit != null) return hit;
            }
            return !Passive && Bounds.Contains(p) ? this : null;
        }

        internal void RaiseMousePress()
        {
            MousePress?.Invoke(this, new MouseEventArgs());
        }

        internal void DoClick(Point p)
        {
            OnClick(p);
            Click?.Invoke(this, new EventArgs());
        }

        // Control-specific reaction to a click (press and release inside), before Click is raised.
        protected virtual void OnClick(Point p) { }

        internal void DrawTree()
        {
            if (!Visible) return;
            DrawSelf();
            for (int i = 0; i < children.Count; i++) children[i].DrawTree();
        }

        protected virtual void DrawSelf() { }
    }
}
