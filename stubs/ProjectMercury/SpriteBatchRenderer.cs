// Replacement for the ProjectMercury particle library, written for this game.
// Draws an emitter's live particles in a SpriteBatch of its own, blending per emitter
// (Emitter.BlendMode "Additive" or anything else for alpha blending).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    public class SpriteBatchRenderer
    {
        // Colours are premultiplied (as MonoGame's content pipeline premultiplies textures),
        // so additive blending adds the source as it is.
        private static readonly BlendState additive = new BlendState
        {
            ColorSourceBlend = Blend.One,
            AlphaSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
        };

        private SpriteBatch spriteBatch;

        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public void LoadContent(ContentManager content)
        {
            if (spriteBatch == null && GraphicsDeviceService != null && GraphicsDeviceService.GraphicsDevice != null)
                spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
        }

        public void RenderEmitter(Emitter emitter, ref Matrix transform)
        {
            if (emitter == null || emitter.Texture == null || emitter.ActiveCount == 0)
                return;
            if (spriteBatch == null)
                LoadContent(null);
            if (spriteBatch == null)
                return;

            Texture2D texture = emitter.Texture;
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            float textureSize = Math.Max(1, Math.Max(texture.Width, texture.Height));
            bool isAdditive = string.Equals(emitter.BlendMode, "Additive", StringComparison.OrdinalIgnoreCase);

            spriteBatch.Begin(SpriteSortMode.Deferred, isAdditive ? additive : BlendState.AlphaBlend,
                null, null, null, null, transform);
            for (int i = 0; i < emitter.ActiveCount; i++)
            {
                Particle p = emitter[i];
                float t = emitter.Progress(p);
                Vector3 rgb = Vector3.Lerp(emitter.StartColour, emitter.EndColour, t);
                float opacity = MathHelper.Clamp(MathHelper.Lerp(emitter.StartOpacity, emitter.EndOpacity, t), 0f, 1f);
                float size = MathHelper.Lerp(emitter.StartSize, emitter.EndSize, t);
                Color colour = new Color(rgb) * opacity;
                spriteBatch.Draw(texture, p.Position, null, colour, 0f, origin, size / textureSize,
                    SpriteEffects.None, 0f);
            }
            spriteBatch.End();
        }
    }
}
