/*
 * Darkens the whole screen by drawing translucent black over it, with opacity taken from the
 * current settings' BaseIntensity. The other BloomSettings fields are stored but not read by this
 * component. Settings starts as the single preset, whose intensity of 1 draws nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BeeStruction
{
    /// <summary>
    /// Stand-in for the bloom post-process: no effect file can be compiled on these machines, so
    /// there is no glow. The scene's own brightness (BloomSettings.BaseIntensity, 1 unchanged, 0
    /// black) is applied by drawing black over the screen.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        public BloomSettings Settings = BloomSettings.PresetSettings[0];
        private SpriteBatch spriteBatch;
        private Texture2D pixel;

        public BloomComponent(Microsoft.Xna.Framework.Game game) : base(game)
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // A 1x1 white texture tinted by the draw colour gives a solid rectangle of any colour
            // and size.
            pixel = new Texture2D(GraphicsDevice, 1, 1);
            pixel.SetData(new[] { Color.White });
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn at intensity 1 or above, or while the component is hidden.
            if (!Visible || Settings.BaseIntensity >= 1) return;
            spriteBatch.Begin();
            // Opacity is 1 minus the clamped intensity. At 0.75 the black is drawn at 0.25, a
            // quarter darker; at 0 or below it is opaque. Color.Black * a scales every channel,
            // which suits SpriteBatch's default premultiplied alpha.
            spriteBatch.Draw(pixel, GraphicsDevice.Viewport.Bounds, Color.Black * (1 - MathHelper.Clamp(Settings.BaseIntensity, 0, 1)));
            spriteBatch.End();
        }
    }

    public class BloomSettings
    {
        public readonly string Name;
        public readonly float BloomThreshold, BlurAmount, BloomIntensity, BaseIntensity, BloomSaturation, BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity,
            float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// This is the only preset. Its BaseIntensity of 1 makes Draw skip entirely.
        /// </summary>
        public static BloomSettings[] PresetSettings = { new BloomSettings("Default", 0.25f, 4, 1.25f, 1, 1, 1) };
    }
}
