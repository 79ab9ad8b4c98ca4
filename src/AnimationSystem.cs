/*
 * Holds an ent's animations and forwards frame, update, render and tint calls to the current one;
 * these calls do nothing while none is current. hasAnimation is a per-type flag array kept beside
 * the list, so setAnimation can reject an unknown type without scanning. The parameterless
 * constructor, used by XML deserialization, leaves parent unset. setParent and loadAssets must
 * follow, and loadAssets makes the first animation current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace BeeStruction
{
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "AnimationSystem")]
    public class AnimationSystem : system {

        [XmlIgnore]
        private Ent parent;
        public List<Animation> animations;
        private Animation currentAnimation;

        public void loadAssets() {
            foreach (Animation a in animations) {
                a.loadAssets();
            }

            // ElementAt(0) throws on an empty list, so a system needs at least one animation
            // before its assets are loaded.
            currentAnimation = animations.ElementAt(0);
        }

        /// <summary>
        /// Indexed by animation type, so every type must be below Info.NUM_ANIMATIONS. The field is
        /// public, so XmlSerializer saves it alongside animations.
        /// </summary>
        public bool[] hasAnimation = new bool[Info.NUM_ANIMATIONS];

        public AnimationSystem() {

        }

        public AnimationSystem(Ent parent) {
            this.parent = parent;
            for (int i = 0; i < Info.NUM_ANIMATIONS; i++)
                hasAnimation[i] = false;
            animations = new List<Animation>();
        }

        public void addAnimation(int type, List<Sprite> frames, List<float> times) {
            Animation a = new Animation(parent, frames, times, type);
            animations.Add(a);
            // A second animation of the same type is appended as well, but setAnimation always
            // takes the first match in list order.
            hasAnimation[type] = true;
        }

        public bool setAnimation(int type) {
            if (!hasAnimation[type]) return false;
            foreach (Animation a in animations) {
                if (a.getAnimationType() == type) {
                    currentAnimation = a;
                    // Rewinds to frame 0, then runs one update with a zero-elapsed GameTime, which
                    // calls Animation.update without advancing time.
                    a.setFrame(0);
                    currentAnimation.update(new GameTime());
                    return true;
                }
            }
            // The flag was set but no animation of this type is in the list, so the flag is
            // cleared and later calls fail at the check above.
            hasAnimation[type] = false;
            return false;
        }

        public int getAnimation() {
            // -1 means no animation is current, for example before loadAssets.
            if (currentAnimation == null) return -1;
            return currentAnimation.getAnimationType();
        }

        public Animation getCurrentAnimation() {
            return currentAnimation;
        }

        public void setFrame(int frame) {
            if (currentAnimation != null)
                currentAnimation.setFrame(frame);
        }

        public Texture2D getCurrentFrame() {
            if (currentAnimation == null) return null;
            return currentAnimation.getCurrentFrame();
        }

        public void incrementFrame() {
            if (currentAnimation != null)
                currentAnimation.incrementFrame();
        }

        public void update(GameTime delta) {
            if (currentAnimation != null)
                currentAnimation.update(delta);
        }

        public void render(GameTime delta) {
            if (currentAnimation != null)
                currentAnimation.render(delta);
        }

        public int getType() {
            return Info.ANIMATION_SYSTEM;
        }

        public Ent getParent() {
            return parent;
        }

        /// <summary>
        /// Passes the new ent down to every animation, since deserialized animations start without
        /// one.
        /// </summary>
        public void setParent(Ent p) {
            parent = p;
            foreach (Animation a in animations) {
                a.setParent(p);
            }
        }

        public void setTint(Color tint) {
            foreach (Animation a in animations) {
                a.setTint(tint);
            }
        }
    }
}
