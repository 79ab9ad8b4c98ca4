// Replacement for the Neoforce Controls GUI library, written for this game.
// The simple widgets: Button, Label, TextBox, CheckBox, ComboBox and SpinBox.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// Draws each simple widget as flat rectangles and text in a fixed set of colours, and gives
    /// some of them a click reaction: a check box flips Checked, a combo box opens or closes the
    /// manager's drop-down and copies a picked item into Text, and a spin box steps its parsed
    /// number by a tenth of its range (one when the range is empty), clamped to Minimum..Maximum
    /// and rounded to four places.
    /// </summary>
    internal static class Palette
    {
        public static readonly Color Face = new Color(70, 74, 82);
        public static readonly Color FaceHover = new Color(92, 98, 108);
        public static readonly Color FacePressed = new Color(50, 53, 60);
        public static readonly Color Field = new Color(235, 235, 235);
        public static readonly Color Border = new Color(25, 25, 30);
        public static readonly Color Focus = new Color(80, 150, 230);
        public static readonly Color Text = Color.White;
        public static readonly Color FieldText = Color.Black;
        public static readonly Color Panel = new Color(40, 42, 48);
        public static readonly Color Caption = new Color(45, 85, 140);
    }

    public class Button : Control
    {
        public Button(Manager manager) : base(manager)
        {
            Width = 72;
            Height = Math.Max(24, manager.LineHeight + 8);
        }

        protected override void DrawSelf()
        {
            Rectangle r = Bounds;
            Color face = Palette.Face;
            if (!Enabled) face = Palette.FacePressed;
            else if (manager.PressedControl == this && r.Contains(manager.MousePosition)) face = Palette.FacePressed;
            else if (manager.HoveredControl == this) face = Palette.FaceHover;
            manager.Fill(r, face);
            manager.Frame(r, Palette.Border);
            manager.DrawText(Text, r, -1, Enabled ? Palette.Text : Color.Gray);
        }
    }

    public class Label : Control
    {
        public Label(Manager manager) : base(manager)
        {
            Passive = true;
            Height = manager.LineHeight;
        }

        protected override void DrawSelf()
        {
            Point o = Origin;
            manager.DrawText(Text, o.X, o.Y, Palette.Text);
        }
    }

    public class TextBox : Control
    {
        public TextBox(Manager manager) : base(manager) { }

        public bool ReadOnly { get; set; }

        internal void Type(List<char> chars)
        {
            if (ReadOnly || chars.Count == 0) return;
            string text = Text ?? "";
            foreach (char c in chars)
            {
                if (c == '\b') text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                else if (manager.CanPrint(c)) text += c;
            }
            Text = text;
        }

        protected override void DrawSelf()
        {
            Rectangle r = Bounds;
            manager.Fill(r, ReadOnly ? Color.LightGray : Palette.Field);
            manager.Frame(r, Focused ? Palette.Focus : Palette.Border);
            // Shows the end of the text when it is wider than the box.
            string shown = Text ?? "";
            while (shown.Length > 0 && manager.TextWidth(shown) > r.Width - 10) shown = shown.Substring(1);
            manager.DrawText(shown, r, 4, Palette.FieldText);
            if (Focused && !ReadOnly)
            {
                int x = r.X + 5 + manager.TextWidth(shown);
                manager.Fill(new Rectangle(x, r.Y + 3, 1, r.Height - 6), Palette.FieldText);
            }
        }
    }

    public class CheckBox : Control
    {
        public CheckBox(Manager manager) : base(manager) { }

        public bool Checked { get; set; }

        protected override void OnClick(Point p)
        {
            Checked = !Checked;
        }

        protected override void DrawSelf()
        {
            Rectangle r = Bounds;
            int size = Math.Min(r.Height, 14);
            Rectangle box = new Rectangle(r.X, r.Y + (r.Height - size) / 2, size, size);
            manager.Fill(box, Palette.Field);
            manager.Frame(box, manager.HoveredControl == this ? Palette.Focus : Palette.Border);
            if (Checked) manager.Fill(new Rectangle(box.X + 3, box.Y + 3, size - 6, size - 6), Palette.Border);
            manager.DrawText(Text, new Rectangle(box.Right + 6, r.Y, r.Width - size - 6, r.Height), 0, Palette.Text);
        }
    }

    // A box whose click opens a drop-down list of Items; the picked item becomes Text.
    public class ComboBox : Control
    {
        private const int MaxRows = 10;
        private int scroll;

        public ComboBox(Manager manager) : base(manager)
        {
            Width = 120;
        }

        public List<object> Items { get; } = new List<object>();

        protected override void OnClick(Point p)
        {
            manager.OpenCombo = manager.OpenCombo == this ? null : this;
        }

        private int RowHeight { get { return manager.LineHeight + 4; } }

        private int Rows
        {
            get
            {
                int room = (manager.Screen.Bottom - Bounds.Bottom) / RowHeight;
                return Math.Min(Items.Count, Math.Max(1, Math.Min(MaxRows, room)));
            }
        }

        private Rectangle ListBounds
        {
            get
            {
                Rectangle r = Bounds;
                return new Rectangle(r.X, r.Bottom, r.Width, Rows * RowHeight);
            }
        }

        internal void ScrollList(int rows)
        {
            scroll = Math.Max(0, Math.Min(scroll + rows, Items.Count - Rows));
        }

        internal void PickAt(Point p)
        {
            Rectangle list = ListBounds;
            if (!list.Contains(p)) return;
            int index = scroll + (p.Y - list.Y) / RowHeight;
            if (index < Items.Count) Text = Convert.ToString(Items[index]);
        }

        internal void DrawList()
        {
            Rectangle list = ListBounds;
            manager.Fill(list, Palette.Field);
            manager.Frame(list, Palette.Border);
            for (int row = 0; row < Rows && scroll + row < Items.Count; row++)
            {
                Rectangle r = new Rectangle(list.X + 1, list.Y + row * RowHeight, list.Width - 2, RowHeight);
                if (r.Contains(manager.MousePosition)) manager.Fill(r, Palette.Focus);
                manager.DrawText(Convert.ToString(Items[scroll + row]), r, 4, Palette.FieldText);
            }
        }

        protected override void DrawSelf()
        {
            Rectangle r = Bounds;
            manager.Fill(r, Palette.Field);
            manager.Frame(r, manager.OpenCombo == this ? Palette.Focus : Palette.Border);
            Rectangle button = new Rectangle(r.Right - r.Height, r.Y, r.Height, r.Height);
            manager.Fill(button, manager.HoveredControl == this ? Palette.FaceHover : Palette.Face);
            manager.Arrow(button, false, Palette.Text);
            manager.DrawText(Text, new Rectangle(r.X, r.Y, r.Width - r.Height, r.Height), 4, Palette.FieldText);
        }
    }

    public enum SpinBoxMode
    {
        Range
    }

    // A number in Text, stepped up or down within Minimum..Maximum by the arrows on its right.
    public class SpinBox : Control
    {
        private const int ArrowWidth = 16;

        /// <summary>
        /// The mode argument is ignored in this stub, so every box steps a number within
        /// Minimum..Maximum, whereas Neoforce's SpinBox keeps the mode it is given.
        /// </summary>
        public SpinBox(Manager manager, SpinBoxMode mode) : base(manager)
        {
            Text = "0";
        }

        public float Minimum { get; set; }
        public float Maximum { get; set; } = 100;

        protected override void OnClick(Point p)
        {
            Rectangle r = Bounds;
            if (p.X < r.Right - ArrowWidth) return;
            float step = Maximum > Minimum ? (Maximum - Minimum) / 10 : 1;
            float value;
            if (!float.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) value = Minimum;
            value += p.Y < r.Y + r.Height / 2 ? step : -step;
            value = (float)Math.Round(Math.Max(Minimum, Math.Min(Maximum, value)), 4);
            Text = value.ToString(CultureInfo.CurrentCulture);
        }

        protected override void DrawSelf()
        {
            Rectangle r = Bounds;
            manager.Fill(r, Palette.Field);
            manager.Frame(r, Palette.Border);
            Rectangle up = new Rectangle(r.Right - ArrowWidth, r.Y, ArrowWidth, r.Height / 2);
            Rectangle down = new Rectangle(up.X, up.Bottom, ArrowWidth, r.Height - up.Height);
            manager.Fill(up, Palette.Face);
            manager.Fill(down, Palette.FacePressed);
            manager.Arrow(up, true, Palette.Text);
            manager.Arrow(down, false, Palette.Text);
            manager.DrawText(Text, new Rectangle(r.X, r.Y, r.Width - ArrowWidth, r.Height), 4, Palette.FieldText);
        }
    }
}
