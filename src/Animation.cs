/*
 * Plays a sprite-based animation by holding a list of Sprite frames and a parallel list of
 * per-frame durations in milliseconds. update accumulates elapsed time, advances to the next frame
 * once the current frame's duration is exceeded, and wraps back to frame 0 after the last. Only
 * the frame at currentFrame is rendered, but every frame is updated each tick. Parent and tint
 * changes are pushed down to all frames.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace BeeStruction
{
    [Serializable()]
    [XmlRoot(IsNullable = true, ElementName="Animation", Namespace=null)]
    public class Animation : system
    {
        [XmlIgnore()]
        private Ent parent;
        /// <summary>
        /// Index i of frames pairs with index i of times, so times needs at least as many entries
        /// as frames.
        /// </summary>
        public List<Sprite> frames = new List<Sprite>();
        public List<float> times = new List<float>();
        public int animationType = 0;
        [XmlIgnore()]
        public int currentFrame = 0;
        [XmlIgnore()]
        public float currentTime = 0f;

        public Animation() { }

        public Animation(Ent parent, List<Sprite> frames, List<float> times, int type)
        {
            this.times = times;
            this.frames = frames;
            this.parent = parent;
            this.animationType = type;
        }

        public int getAnimationType()
        {
            return this.animationType;
        }

        public void loadAssets()
        {
            foreach (Sprite f in frames)
            {
                f.loadAssets();
            }
        }

        /// <summary>
        /// Negative indices leave currentFrame unchanged, and any index at or past the end wraps to
        /// 0.
        /// </summary>
        public void setFrame(int frame)
        {
            if (frame < frames.Count && frame >= 0)
            {
                currentFrame = frame;
            }
            else
            {
                if (frame >= frames.Count)
                {
                    currentFrame = 0;
                }
            }
        }

        public Texture2D getCurrentFrame()
        {
            return frames.ElementAt<Sprite>(currentFrame).getTexture();
        }

        public void incrementFrame()
        {
            setFrame(currentFrame + 1);
        }

        /// <summary>
        /// With times [100, 100] and 16 ms ticks, the seventh tick reaches 112 ms, which exceeds
        /// 100, so the frame advances and the 12 ms surplus is discarded.
        /// </summary>
        public void update(GameTime delta)
        {
            currentTime += (float)delta.ElapsedGameTime.TotalMilliseconds;

            // The comparison is strict, so a frame shows for longer than its listed duration,
            // never exactly that long.
            if (currentTime > times.ElementAt<float>(currentFrame))
            {
                currentTime = 0f;
                incrementFrame();
            }

            foreach (Sprite f in frames)
            {
                f.update(delta);
            }
        }

        public void render(GameTime delta)
        {
            frames.ElementAt<Sprite>(currentFrame).render(delta);
        }

        public int getType()
        {
            return Info.ANIMATION;
        }

        public Ent getParent()
        {
            return parent;
        }

        /// <summary>
        /// The new parent is copied into every frame as well, so that each Sprite matches the
        /// Animation's owner.
        /// </summary>
        public void setParent(Ent p)
        {
            this.parent = p;
            foreach (Sprite f in frames)
            {
                f.setParent(p);
            }
        }

        public void setTint(Color tint)
        {
            foreach (Sprite f in frames)
            {
                f.setTint(tint);
            }
        }
    }
}
