/*
 * Draws parallax layers behind or over the world. Layers pair by index with Zooms, and each zoom
 * gets its own camera. update copies the main camera's position, scaled by its zoom, and its
 * rotation into those cameras, and render tiles each layer's texture across the span its camera
 * sees. The parameterless constructor serves XML, which skips cameras, so loadAssets must run to
 * rebuild them and load the sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace BeeStruction
{
    [Serializable]
    [XmlRootAttribute("ScrollingBackground", Namespace = null, IsNullable = true)]
    public class ScrollingBackground
    {

        [XmlIgnore]
        private List<XNA2dCamera> cameras = new List<XNA2dCamera>();

	    public List<Sprite> layers;
        public List<float> Zooms;
        public float zoomFactor = 0.12f;

        public bool enabled = true;

        public ScrollingBackground()
        {

        }

        public void loadAssets()
        {
            foreach (Sprite layer in layers)
            {
                layer.loadAssets();
            }

            // Appends one camera per zoom; cameras starts empty after deserialization, so a single
            // call gives one camera per layer.
            foreach (float layerZoom in Zooms)
            {
                XNA2dCamera camera = new XNA2dCamera(0, 0, Info.SCREENX, Info.SCREENY, Program.game);
                camera.Zoom = new Vector2(layerZoom, layerZoom);
                cameras.Add(camera);
            }
        }


        public ScrollingBackground (List<Sprite> layers, List<float> zooms)
        {
            if (enabled)
            {
                this.layers = layers;
                this.Zooms = zooms;

                cameras = new List<XNA2dCamera>();
                foreach (float layerZoom in zooms)
                {
                    XNA2dCamera camera = new XNA2dCamera(0, 0, Info.SCREENX, Info.SCREENY, Program.game);
                    camera.Zoom = new Vector2(layerZoom, layerZoom);
                    cameras.Add(camera);
                }
            }
        }


        public void update(GameTime delta)
        {
            if (enabled)
            {
                foreach (XNA2dCamera camera in cameras)
                {
                    // The position is scaled by the main zoom, so zooming in moves every layer
                    // camera further for the same world position.
                    camera.Position = Game.camera.Position * Game.camera.Zoom;
                    camera.Rotation = Game.camera.Rotation;
                }
            }
        }

        public void render(GameTime delta)
        {
            if (enabled)
            {
                foreach (Sprite layer in layers)
                {
                    // modX snaps the left tile edge to a multiple of the texture width. For
                    // position 5000 at zoom 1, a layer zoom of 1.05 and a width of 1024,
                    // (int)(5000 - 2857.1) = 2142, and 2142 / 1024 = 2, giving 2048. The integer
                    // division truncates toward zero.
                    int modX = (int)(Game.camera.Position.X * Game.camera.Zoom.X -
                        3000 / cameras.ElementAt(layers.IndexOf(layer)).Zoom.X) /
                        layer.texture.Width;
                    int modY = (int)(Game.camera.Position.Y * Game.camera.Zoom.Y -
                        2000 / cameras.ElementAt(layers.IndexOf(layer)).Zoom.Y) /
                        layer.texture.Height;

                    modX *= layer.texture.Width;
                    modY *= layer.texture.Height;
                    Game.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                        null, null, null, null, cameras.ElementAt(layers.IndexOf(layer)).ViewTransformationMatrix());

                    // Columns start at modX scaled by the layer scale and stop once they pass modX
                    // plus 6000 divided by this layer's zoom, so a lower zoom draws more tiles.
                    for (float i = modX * layer.scale; i < (modX + 6000 / cameras.ElementAt(layers.IndexOf(layer)).Zoom.X) * layer.scale; i += layer.texture.Width * layer.scale)
                    {
                        // Rows start at -650 times the layer scale and stop before y 200, stepping
                        // by one scaled texture height.
                        for (float j = -650 * layer.scale; j < 200; j += layer.texture.Height * layer.scale)
                        {
                            Game.spriteBatch.Draw(layer.texture, new Vector2(i, j), null, Color.White, 0,
                            Vector2.Zero, layer.scale, SpriteEffects.None, layer.layer);
                        }
                    }
                    // Each layer ends its own batch because each one uses a different camera
                    // matrix.
                    Game.spriteBatch.End();
                }
            }
        }
    }
}
