// Replacement for the Neoforce Controls GUI library, written for this game.
// Manager owns the top-level controls, routes mouse and keyboard input to them and draws them.
// It registers itself as a drawable component of the game, so it is updated and drawn every frame
// even when nobody calls Update/Draw on it; direct calls in the same frame are ignored.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TomShane.Neoforce.Controls
{
    public class Manager : DrawableGameComponent
    {
        private static readonly TimeSpan ToolTipDelay = TimeSpan.FromSeconds(0.5);

        private readonly string skin;
        private readonly List<Control> controls = new List<Control>();
        private readonly List<char> typed = new List<char>();
        private bool initialized;
        private SpriteBatch batch;
        private Texture2D pixel;
        private SpriteFont font;
        private HashSet<char> glyphs;
        private MouseState lastMouse;
        private TimeSpan lastUpdate = TimeSpan.MinValue, lastDraw = TimeSpan.MinValue;
        private Control hovered;
        private TimeSpan hoverStart;

        public Manager(Game game, GraphicsDeviceManager graphics, string skin) : base(game)
        {
            this.skin = skin;
            DrawOrder = 1000;
            game.Components.Add(this);
            game.Window.TextInput += OnTextInput;
        }

        internal Control FocusedControl { get; set; }
        internal Control PressedControl { get; private set; }
        internal Control HoveredControl { get { return hovered; } }
        internal ComboBox OpenCombo { get; set; }
        internal Point MousePosition { get; private set; }
        internal Rectangle Screen { get { return Game.GraphicsDevice.Viewport.Bounds; } }
        internal int LineHeight { get { return font == null ? 16 : font.LineSpacing; } }

        // Loads the skin's font; safe to call more than once (the game may call it too).
        public override void Initialize()
        {
            if (initialized) return;
            initialized = true;
            base.Initialize();
            batch = new SpriteBatch(Game.GraphicsDevice);
            pixel = new Texture2D(Game.GraphicsDevice, 1, 1);
            pixel.SetData(new[] { Color.White });
            font = Game.Content.Load<SpriteFont>(skin);
            glyphs = new HashSet<char>(font.Characters);
        }

        public void Add(Control control)
        {
            if (control == null || controls.Contains(control)) return;
            controls.Add(control);
            // A window nobody placed opens in the middle of the screen.
            if (control is Window window && !window.Placed) window.Center(Screen);
        }

        public override void Update(GameTime gameTime)
        {
            if (!initialized || gameTime.TotalGameTime == lastUpdate) return;
            lastUpdate = gameTime.TotalGameTime;

            MouseState mouse = Mouse.GetState();
            bool press = mouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Released;
            bool release = mouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed;
            int wheel = mouse.ScrollWheelValue - lastMouse.ScrollWheelValue;
            lastMouse = mouse;
            List<char> chars = new List<char>(typed);
            typed.Clear();
            if (!Game.IsActive) return;

            Point p = new Point(mouse.X, mouse.Y);
            MousePosition = p;
            Control hover = FindAt(p);
            if (hover != hovered)
            {
                hovered = hover;
                hoverStart = gameTime.TotalGameTime;
            }

            if (OpenCombo != null && !OpenCombo.Shown) OpenCombo = null;
            if (OpenCombo != null)
            {
                if (wheel != 0) OpenCombo.ScrollList(wheel > 0 ? -1 : 1);
                if (press)
                {
                    // Any press while the list is open picks from it or closes it, and goes no further.
                    ComboBox combo = OpenCombo;
                    OpenCombo = null;
                    combo.PickAt(p);
                    press = false;
                }
            }

            if (press)
            {
                BringToFront(hover);
                PressedControl = hover;
                FocusedControl = hover;
                if (hover != null) hover.RaiseMousePress();
            }
            if (release)
            {
                Control target = PressedControl;
                PressedControl = null;
                if (target != null && target.Shown && target.Enabled && target.Bounds.Contains(p)) target.DoClick(p);
            }

            if (FocusedControl is TextBox box && box.Shown && box.Enabled) box.Type(chars);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!initialized || gameTime.TotalGameTime == lastDraw) return;
            lastDraw = gameTime.TotalGameTime;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);
            for (int i = 0; i < controls.Count; i++) controls[i].DrawTree();
            if (OpenCombo != null && OpenCombo.Shown) OpenCombo.DrawList();
            DrawToolTip(gameTime);
            batch.End();
        }

        private Control FindAt(Point p)
        {
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                Control hit = controls[i].FindAt(p);
                if (hit != null) return hit;
            }
            return null;
        }

        // The top-level control holding c is moved to the end of the list, so it draws and hits first.
        private void BringToFront(Control c)
        {
            while (c != null && c.Parent != null) c = c.Parent;
            if (c == null || !controls.Remove(c)) return;
            controls.Add(c);
        }

        private void DrawToolTip(GameTime gameTime)
        {
            if (hovered == null || !hovered.Shown || OpenCombo != null || PressedControl != null) return;
            if (hovered.ToolTip == null || string.IsNullOrEmpty(hovered.ToolTip.Text)) return;
            if (gameTime.TotalGameTime - hoverStart < ToolTipDelay) return;
            string text = hovered.ToolTip.Text;
            Rectangle screen = Screen;
            Rectangle r = new Rectangle(MousePosition.X + 12, MousePosition.Y + 20, TextWidth(text) + 8, LineHeight + 4);
            r.X = Math.Max(0, Math.Min(r.X, screen.Right - r.Width));
            if (r.Bottom > screen.Bottom) r.Y = MousePosition.Y - r.Height - 4;
            Fill(r, new Color(255, 255, 225));
            Frame(r, Color.Black);
            DrawText(text, r.X + 4, r.Y + 2, Color.Black);
        }

        private void OnTextInput(object sender, TextInputEventArgs e)
        {
            // DesktopGL reports Backspace here as '\b' (with key repeat); other control characters are ignored.
            if ((e.Character == '\b' || !char.IsControl(e.Character)) && typed.Count < 256) typed.Add(e.Character);
        }

        // Drawing helpers used by the controls while the batch is open.

        internal void Fill(Rectangle r, Color color)
        {
            batch.Draw(pixel, r, color);
        }

        internal void Frame(Rectangle r, Color color)
        {
            Fill(new Rectangle(r.X, r.Y, r.Width, 1), color);
            Fill(new Rectangle(r.X, r.Bottom - 1, r.Width, 1), color);
            Fill(new Rectangle(r.X, r.Y, 1, r.Height), color);
            Fill(new Rectangle(r.Right - 1, r.Y, 1, r.Height), color);
        }

        // A small triangle centred in r, pointing up or down.
        internal void Arrow(Rectangle r, bool up, Color color)
        {
            int h = Math.Max(2, Math.Min(r.Width, r.Height) / 3);
            int cx = r.X + r.Width / 2, y0 = r.Y + (r.Height - h) / 2;
            for (int i = 0; i < h; i++)
            {
                int half = up ? i : h - 1 - i;
                Fill(new Rectangle(cx - half, y0 + i, half * 2 + 1, 1), color);
            }
        }

        internal void DrawText(string text, int x, int y, Color color)
        {
            batch.DrawString(font, Printable(text), new Vector2(x, y), color);
        }

        // Draws text vertically centred in r, starting at r.X + pad (or centred when pad < 0).
        internal void DrawText(string text, Rectangle r, int pad, Color color)
        {
            int x = pad < 0 ? r.X + (r.Width - TextWidth(text)) / 2 : r.X + pad;
            DrawText(text, x, r.Y + (r.Height - LineHeight) / 2, color);
        }

        internal int TextWidth(string text)
        {
            return (int)font.MeasureString(Printable(text)).X;
        }

        internal bool CanPrint(char c)
        {
            return font.DefaultCharacter != null || glyphs.Contains(c);
        }

        // The font throws on characters it lacks, so those are dropped.
        private string Printable(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            if (font.DefaultCharacter != null) return text;
            char[] kept = Array.FindAll(text.ToCharArray(), c => c == '\n' || glyphs.Contains(c));
            return kept.Length == text.Length ? text : new string(kept);
        }
    }
}
