using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;

namespace BeeStruction {
    [Serializable, XmlRootAttribute("Voice", Namespace = null, IsNullable = true)]
    public class Voice : system {
        /// <summary>
        /// Counts down in milliseconds; the first sound plays about five seconds after the voice
        /// starts updating.
        /// </summary>
        private int speakCounter = 5000;
        private int msToSpeak = 5000; //milliseconds for 5 seconds

        /// <summary>
        /// Must be set before update, which reads the parent's systems and body.
        /// </summary>
        public Ent parent;
        [XmlIgnore]
        public SoundEffect STATE = null;

        #region Voices
        [XmlIgnore]
        public Random voice = new Random();

        public List<string> idleAssets = new List<String>();
        [XmlIgnore]
        public List<SoundEffect> idleList;

        public List<string> attackAssets = new List<String>();
        [XmlIgnore]
        public List<SoundEffect> attackList;

        public List<string> defendAssets = new List<String>();
        [XmlIgnore]
        public List<SoundEffect> defendList;
        #endregion

        public Ent getParent() { return parent; }
        public int getType() { return Info.VOICE; }

        /**
        * This method generates a random voice
        * out of a list of noises.
        */
        public SoundEffect entVoiceType(int state) {
            if (state == 1)
                idleVoice();
            else if (state == 2)
                attackVoice();
            else if (state == 3)
                defendVoice();
            return STATE;
        }

        /**
         * Selects a random voice from the list
         * of idle noises.
         */
        private int idleVoice() {
            // Throws if the list is empty, because modulo by zero is not allowed.
            int rand = voice.Next() % idleList.Count;
            int count = 0;
            foreach (SoundEffect item in idleList) {
                if (count == rand) {
                    STATE = item;
                    return 1;
                }
                else count++;
            }
            return 0;

        }

        /**
         * Selects a random voice from the list
         * of attack noises.
         */
        private int attackVoice() {
            int rand = voice.Next() % attackList.Count;
            int count = 0;

            foreach (SoundEffect item in attackList) {
                if (count == rand) {
                    STATE = item;
                    return 1;
                }
                else count++;
            }
            return 0;
        }

        /**
         * Selects a random voice from the list
         * of defend noises.
         */
        private int defendVoice() {
            int rand = voice.Next() % defendList.Count;
            int count = 0;

            foreach (SoundEffect item in defendList) {
                if (count == rand) {
                    STATE = item;
                    return 1;
                }
                else count++;

            }

            return 0;

        }

        /*
         * This is used to update the voice sounds by a
         * random timer based on the current state.
         */
        public void update(GameTime delta) {
            // Up to 4 extra milliseconds are taken off each frame so voices spread out instead of
            // speaking together.
            speakCounter -= delta.ElapsedGameTime.Milliseconds + voice.Next(5);

            // A new sound is picked every frame, not only when it plays; if the parent has both
            // systems, attacking wins, then fleeing.
            if (parent.hasSys(Info.FLEE)) {
                Flee flee = (Flee)parent.getSystem(Info.FLEE);
                if (flee.fleeing == true)
                    defendVoice();
                else
                    idleVoice();
            }
            if (parent.hasSys(Info.ATTACK)) {
                Attack attack = (Attack)parent.getSystem(Info.ATTACK);
                if (attack.attacking == true)
                    attackVoice();
                else if (!parent.hasSys(Info.FLEE) || !((Flee)parent.getSystem(Info.FLEE)).fleeing)
                    idleVoice();
            }


            // The counter is reset to the full interval, so any overshoot below zero is dropped.
            if (speakCounter <= 0) {
                playState();
                speakCounter = msToSpeak;
            }
        }

        public void render(GameTime delta) { }

        public void loadAssets() {
            attackList = new List<SoundEffect>();
            defendList = new List<SoundEffect>();
            idleList = new List<SoundEffect>();

            foreach (string item in attackAssets) {
                attackList.Add(Game.contentManager.Load<SoundEffect>(item));
            }

            foreach (string item in defendAssets) {
                defendList.Add(Game.contentManager.Load<SoundEffect>(item));
            }

            foreach (string item in idleAssets) {
                idleList.Add(Game.contentManager.Load<SoundEffect>(item));
            }
            // Picks an initial idle sound so something is ready to play; fails if no idle assets
            // are listed.
            idleVoice();
            voice = new Random();
        }

        public void setParent(Ent p) {
            this.parent = p;
        }

        /**
         * This method plays the current state with its
         * position based on the users current position.
         */
        private void playState() {
            if (STATE == null) return;

            // Played at the body's last saved position, so the parent must have a body.
            Game.soundManager.playAt(STATE, parent.getBody().lastPosition, 0, .05f);
        }
    }
}
