/*
 * A drawable component that follows its parent ent's physics body: update copies the body's
 * position each frame, adds a fixed spin and can replace the rotation with the body's angle or
 * direction of travel. render converts the position to screen space and draws the texture centred
 * on it. Only textureAssetName is serialized, and loadAssets reloads the texture from it.
 */
using System;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BeeStruction
{
    [XmlRoot("Sprite", IsNullable = true)]
    [Serializable]
    public class Sprite : system
    {
        [XmlIgnore]
        public Texture2D texture;
        [XmlIgnore]
        public Vector2 pos;
        public float rot;
        [XmlIgnore]
        public Ent parent;
        public string textureAssetName = "";

        public float scale = 1;
        public Color tint = Color.White;

        public float layer = 0;
        public float rotspeed = 0;
        public bool rotatesWithParent;
        public bool simpleRotation;
        public bool flipsWithMotion = false;

        /// <summary>
        /// Used only when drawInRectangle is set, in place of scale; left at zero they give a
        /// zero-sized rectangle.
        /// </summary>
        public float scaleX;
        public float scaleY;

        public bool drawInRectangle;

        public Sprite()
        {

        }

        /// <summary>
        /// These constructors read t.Name, so only the one taking an Ent accepts a null texture.
        /// </summary>
        public Sprite(Texture2D t)
        {
            texture = t;
            textureAssetName = t.Name;
        }
        public Sprite(Texture2D t, Ent p)
        {
            texture = t;
            parent = p;
            if(t!=null)
                textureAssetName = t.Name;
        }
        public Sprite(Texture2D t, Vector2 ps)
        {
            texture = t;
            pos = ps;
            textureAssetName = t.Name;
        }
        public Sprite(Texture2D t, Vector2 ps, float l)
        {
            texture = t;
            pos = ps;
            layer = l;
            textureAssetName = t.Name;
        }

        public void setAssetName(string asset)
        {
            textureAssetName = asset;
        }
        public void loadAssets()
        {
            // A null or empty name leaves the current texture unchanged.
            if(textureAssetName!=null && !textureAssetName.Equals(""))
            texture = Game.contentManager.Load<Texture2D>(textureAssetName);
        }

        public void loadAssets(string name)
        {
            textureAssetName = name;
            texture = Game.contentManager.Load<Texture2D>(name);
        }

        public void rotateWithParent(bool p)
        {
            rotatesWithParent = p;
        }

        public void setParent(Ent p)
        {
            parent = p;
        }
        public void setScale(float s)
        {
            scale = s;
        }
        public void setRotation(float r)
        {
            rot = r; 
        }
        public void setLayer(float layer)
        {
            this.layer = layer;
        }
        public void rotate(float r)
        {
            rot += (r);

        }
        public void setTint(byte r, byte g, byte b)
        {
            tint = new Color(r, g, b);
        }
        public void setTint(Color c)
        {
            tint = c;
        }
        public void setPosition(Vector2 p)
        {
            pos = p;
        }
        
        public void setRotSpeed(float speed)
        {
            rotspeed = speed;
        }


        public void render(GameTime delta)
        {


            Vector2 screenPos = Info.WorldToScreen(pos);

            SpriteEffects flipStatus = SpriteEffects.None;

            // Flips horizontally only while the parent body's last X velocity exceeds 0.1; at rest
            // or moving left it draws unflipped.
            if (flipsWithMotion && parent != null && parent.getBody() != null)
            {
                if (parent.getBody().lastVelocity.X > .1)
                    flipStatus = SpriteEffects.FlipHorizontally;

            }


            // Rotates and scales about the texture's centre and passes layer as the draw depth.
            if(texture != null && !drawInRectangle)
                Game.spriteBatch.Draw(texture, screenPos, null, this.tint, this.rot,
                    new Vector2(texture.Width / 2, texture.Height / 2), this.scale, flipStatus, layer);
          

            else if (drawInRectangle)
            {
                // Ignores rot and layer and centres a box of texture size times scaleX and scaleY
                // on the screen point: a 64x32 texture, scaleX 2, scaleY 1 at (100,50) gives
                // (36,34), size 128 by 32. When flipped, width and height are negated instead.
                if(flipStatus == SpriteEffects.None)
                    Game.spriteBatch.Draw(texture, new Rectangle((int)(screenPos.X - (texture.Width / 2)*scaleX),
                        (int)(screenPos.Y - (texture.Height / 2) * scaleY), (int)(texture.Width * scaleX), (int)(texture.Height * scaleY)), tint);
                else
                    Game.spriteBatch.Draw(texture, new Rectangle((int)(screenPos.X - (texture.Width / 2) * scaleX),
                        (int)(screenPos.Y - (texture.Height / 2) * scaleY), (int)(-texture.Width * scaleX), (int)(-texture.Height * scaleY)), tint);

            }

        }


        public void update(GameTime delta)
        {
            // A non-null parent must have a body, since its position is read without a check.
            if (parent != null)
                pos = new Vector2(parent.getBody().getBody().GetPosition().X, parent.getBody().getBody().GetPosition().Y);

            // rotspeed is added once per call, not scaled by elapsed time.
            rotate(rotspeed);

            // simpleRotation wins and sets the angle to the direction of travel, so velocity (0,1)
            // gives pi/2; otherwise rotatesWithParent copies the body angle. Either way the spin
            // just added is overwritten, and a parent is required.
            if (rotatesWithParent && !simpleRotation)
            {
                this.setRotation(parent.getBody().getBody().GetAngle());
            }
            else if (simpleRotation)
            {
                setRotation((float)Math.Atan2(parent.getBody().getBody().GetLinearVelocity().Y,parent.getBody().getBody().GetLinearVelocity().X));


            }

        }


        public Texture2D getTexture()
        {
            return texture;
        }

        public int getType()
        {
            return Info.SPRITE;
        }

        public Ent getParent()
        {
            return parent;
        }









    }

}
