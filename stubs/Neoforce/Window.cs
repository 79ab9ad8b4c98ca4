// Replacement for the Neoforce Controls GUI library, written for this game.
// Containers: Window (caption bar, close button), Dialog (caption and description texts), Sidebar.
using System;
using Microsoft.Xna.Framework;

namespace TomShane.Neoforce.Controls
{
    public class Window : Control
    {
        private const int Padding = 8;

        public Window(Manager manager) : base(manager)
        {
            Width = 400;
            Height = 300;
        }

        public bool CaptionVisible { get; set; } = true;
        public bool CloseButtonVisible { get; set; } = true;
        public bool BorderVisible { get; set; } = true;
        // Kept for the callers; no icon is drawn.
        public bool IconVisible { get; set; } = true;

        public event WindowClosedEventHandler Closed;

        private int CaptionHeight { get { return CaptionVisible ? manager.LineHeight + 6 : 0; } }

        internal override Point ClientOrigin
        {
            get
            {
                Point o = Origin;
                return new Point(o.X, o.Y + CaptionHeight);
            }
        }

        // The window grows to enclose its visible children, so nothing hangs outside it.
        internal override Rectangle Bounds
        {
            get
            {
                Rectangle r = base.Bounds;
                foreach (Control child in Children)
                {
                    if (!child.Visible) continue;
                    Rectangle c = child.Bounds;
                    r = Rectangle.Union(r, new Rectangle(c.X, c.Y, c.Width + Padding, c.Height + Padding));
                }
                return r;
            }
        }

        private Rectangle CloseBounds
        {
            get
            {
                Rectangle r = Bounds;
                int size = Math.Max(14, manager.LineHeight);
                return new Rectangle(r.Right - size - 3, r.Y + 3, size, size);
            }
        }

        internal void Center(Rectangle screen)
        {
            Rectangle r = Bounds;
            Left += screen.X + (screen.Width - r.Width) / 2 - r.X;
            Top += screen.Y + (screen.Height - r.Height) / 2 - r.Y;
        }

        protected override void OnClick(Point p)
        {
            if (CloseButtonVisible && CloseBounds.Contains(p))
            {
                Visible = false;
                if (manager.FocusedControl != null && !manager.FocusedControl.Shown) manager.FocusedControl = null;
                Closed?.Invoke(this, new WindowClosedEventArgs());
            }
        }

        protected override void DrawSelf()
        {
            Rectangle r = Bounds;
            manager.Fill(r, Palette.Panel);
            if (CaptionVisible)
            {
                Rectangle bar = new Rectangle(r.X, r.Y, r.Width, CaptionHeight);
                manager.Fill(bar, Palette.Caption);
                manager.DrawText(Text, bar, 6, Palette.Text);
            }
            if (BorderVisible) manager.Frame(r, Palette.Border);
            if (CloseButtonVisible)
            {
                Rectangle close = CloseBounds;
                manager.Fill(close, close.Contains(manager.MousePosition) ? new Color(200, 60, 60) : new Color(150, 45, 45));
                manager.DrawText("x", close, -1, Palette.Text);
            }
        }
    }

    // A window with a caption line and a description line inside it.
    public class Dialog : Window
    {
        public Dialog(Manager manager) : base(manager)
        {
            Height = 100;
            Caption = new Label(manager) { Left = 8, Top = 6, Width = Width - 16 };
            Description = new Label(manager) { Left = 8, Top = 12 + manager.LineHeight, Width = Width - 16 };
            Add(Caption);
            Add(Description);
        }

        public Label Caption { get; private set; }
        public Label Description { get; private set; }
    }

    // A plain panel that holds other controls.
    public class Sidebar : Control
    {
        public Sidebar(Manager manager) : base(manager)
        {
            Width = 200;
            Height = 300;
        }

        protected override void DrawSelf()
        {
            Rectangle r = Bounds;
            manager.Fill(r, Palette.Panel);
            manager.Fill(new Rectangle(r.Right - 1, r.Y, 1, r.Height), Palette.Border);
        }
    }
}
