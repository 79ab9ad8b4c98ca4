/*
 * Plays music and positional sound effects. Volume falls off with squared distance from the
 * camera's world position and scales with zoom, pan follows the horizontal offset, and most
 * methods clamp both before creating a SoundEffectInstance. Looping sounds are tracked by two
 * parallel lists that share an index per effect. loopAt starts an effect once, and later calls
 * only retune that instance. stop silences it through its volume but leaves it running. All
 * methods read global state from Game and Info, and the positional ones need Game.camera to exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace BeeStruction
{
    public class SoundManager {

        /// <summary>
        /// Index i in soundsLooping matches index i in instancesLooping. Nothing removes entries,
        /// so each looped effect keeps its slot for the life of the manager.
        /// </summary>
        public List<SoundEffect> soundsLooping = new List<SoundEffect>();
        public List<SoundEffectInstance> instancesLooping = new List<SoundEffectInstance>();

        public SoundManager() {
            
        }

        public void loopMusic(Song m) {
            // Music volume is taken from the configuration's SFXVolume each time playback starts.
            MediaPlayer.Volume = Game.config.SFXVolume;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(m);
        }

        public void stopMusic() {
            MediaPlayer.Stop();
        }

        public SoundEffectInstance playAt(SoundEffect fx, Vector2 pos, float pitch, float volumeModifier) {
            // The camera position is converted with ScreenToWorld so that subtracting it from pos
            // gives the source's offset from the listener.
            Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
            float rad = relVec.LengthSquared();
            // Inverse-square falloff, with 0.5 added so the result stays finite at distance 0. At
            // the camera it is 2; at offset (1, 1), LengthSquared is 2 and the volume is 0.4,
            // before the modifiers.
            float volume = 1.0f / (rad + 0.5f);
            volume *= Info.soundModifier;

            // Volume scales with Zoom.X relative to ZOOMSOUNDFALLOFF.
            volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;
            volume *= volumeModifier;

            // The cap is Info.SFXVOLUME rather than 1.
            if (volume > Info.SFXVOLUME)
            {
                volume = Info.SFXVOLUME;
            }

            if (volume < 0) volume = 0;

            // SoundEffectInstance accepts pitch from -1 to 1, one octave down or up.
            if (pitch > 1) pitch = 1;
            if (pitch < -1) pitch = -1;

            // Pan comes from the horizontal offset alone: with panModifier 10, an offset of X 5
            // gives a pan of 0.5.
            float pan = relVec.X / Info.panModifier;

            if (pan > 1) pan = 1;
            if (pan < -1) pan = -1;

            SoundEffectInstance fxI = fx.CreateInstance();
            fxI.Pitch = pitch;
            fxI.Volume = volume;
            fxI.IsLooped = false;
            fxI.Pan = pan;
            fxI.Play();

            return fxI;
        }

        

        /// <summary>
        /// This variant returns null for a null fx, and also when pan is NaN or at or beyond full
        /// left or right, so distant sources are dropped rather than clamped. Volume is capped at 1
        /// and has no lower clamp.
        /// </summary>
        public SoundEffectInstance playAtRandom(SoundEffect fx, Vector2 pos, float pitchModifier, bool looped) {
            if (fx != null) {
                Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                float rad = relVec.LengthSquared();
                float volume = 1.0f / (rad + 0.5f);
                volume *= Info.soundModifier;

                volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                if (volume > 1) {
                    volume = 1;
                }

                float pan = relVec.X / Info.panModifier;
                // Both comparisons are false for NaN, which a 0/0 division gives when panModifier
                // and the offset are both zero, so the explicit NaN check spells that case out.
                if (!Single.IsNaN(pan) && pan < 1 && pan > -1) {
                    SoundEffectInstance fxI = fx.CreateInstance();
                    // The pitch is 0.25 + r*m - m with r in [0, 1), which falls in [0.25 - m,
                    // 0.25). With m 0.5, that range is -0.25 to just under 0.25.
                    fxI.Pitch = 0.25f + (float)Info.generator.NextDouble() * pitchModifier - (pitchModifier);
                    fxI.Volume = volume;
                    fxI.IsLooped = looped;
                    fxI.Pan = pan;
                    fxI.Play();
                    return fxI;
                }
            }
            return null;
        }

        /// <summary>
        /// The unlooped variant clamps volume and pan instead of rejecting the sound, and returns
        /// null only for a null fx.
        /// </summary>
        public SoundEffectInstance playAtRandom(SoundEffect fx, Vector2 pos, float pitchModifier) {
            if (fx != null) {
                Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                float rad = relVec.LengthSquared();
                float volume = 1.0f / (rad + 0.5f);
                volume *= Info.soundModifier;

                volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                if (volume > Info.SFXVOLUME) {
                    volume = Info.SFXVOLUME;
                }

                if (volume < 0) {
                    volume = 0;
                }

                float pan = relVec.X / Info.panModifier;
                if (pan > 1) pan = 1;
                if (pan < -1) pan = -1;

                SoundEffectInstance fxI = fx.CreateInstance();
                fxI.Pitch = 0.25f + (float)Info.generator.NextDouble() * pitchModifier - (pitchModifier);
                fxI.Volume = volume;
                fxI.IsLooped = false;
                fxI.Pan = pan;
                fxI.Play();
                return fxI;
            }
            return null;
        }

        public void play(SoundEffect fx) {
            fx.Play();
        }

        public void playVoice(SoundEffect fx) {
            // Plays unpositioned, at VOICEVOLUME.
            play(fx, 1.0f * Info.VOICEVOLUME);
        }

        public void play(SoundEffect fx, float volume) {
            // Pitch 0 and pan 0 play at normal pitch, centred.
            fx.Play(volume, 0, 0);
        }

        public void loop(SoundEffect fx) {
            // Pitch 0, volume 1 (capped by SFXVOLUME on first start), centred.
            loopAt(fx, 0, 1.0f, 0);
        }

        public void stop(SoundEffect fx) {
            if (soundsLooping.Contains(fx)) {
                // The volume is set to 0 while the instance keeps looping and stays in the lists,
                // so a later loopAt call for the same effect makes it audible again.
                instancesLooping.ElementAt(soundsLooping.IndexOf(fx)).Volume = 0;
            }
        }

        public void loopAt(SoundEffect fx, float pitchModifier, float volume, float pan) {
            // The first call for an effect creates and records its instance. A null fx is neither
            // played nor recorded.
            if (!soundsLooping.Contains(fx)) {
                if (fx != null) {
                    if (volume > Info.SFXVOLUME) {
                        volume = Info.SFXVOLUME;
                    }

                    if (volume < 0) {
                        volume = 0;
                    }

                    if (pan > 1) pan = 1;
                    if (pan < -1) pan = -1;

                    SoundEffectInstance fxI = fx.CreateInstance();
                    fxI.Pitch = pitchModifier;
                    fxI.Volume = volume;
                    fxI.IsLooped = true;
                    fxI.Pan = pan;
                    fxI.Play();
                    soundsLooping.Add(fx);
                    instancesLooping.Add(fxI);
                }

            }
            else {
                // Later calls retune the existing instance, and here volume is capped at 1 rather
                // than at SFXVOLUME.
                SoundEffectInstance fxI = instancesLooping.ElementAt(soundsLooping.IndexOf(fx));
                if (volume > 1) {
                    volume = 1;
                }

                if (volume < 0) {
                    volume = 0;
                }

                if (pan > 1) pan = 1;
                if (pan < -1) pan = -1;

                fxI.Pan = pan;
                fxI.Pitch = pitchModifier;
                fxI.Volume = volume;
            }
        }

        /// <summary>
        /// Positional looping: volume comes from distance falloff, zoom, SFXVOLUME and
        /// volumeModifier as a percentage, where 100 leaves it unchanged.
        /// </summary>
        public void loopAt(SoundEffect fx, float pitchModifier, float volumeModifier, Vector2 pos) {
            if (!soundsLooping.Contains(fx)) {
                if (fx != null) {
                    Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                    // The squared distance is divided by 30 and 0.05 is added. At the camera this
                    // gives 1/0.05 = 20 before the other factors, clamped to 1 at the end; at a
                    // squared distance of 30 it gives 1/1.05, about 0.95.
                    float rad = relVec.LengthSquared()/30f;
                    float volume = 1.0f / (rad + 0.05f);
                    volume *= Info.soundModifier;

                    volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                    volume *= Info.SFXVOLUME;
                    volume *= volumeModifier / 100f;
                    if (volume > 1) {
                        volume = 1;
                    }

                    if (volume < 0) {
                        volume = 0;
                    }

                    float pan = relVec.X / Info.panModifier;
                    if (pan > 1) pan = 1;
                    if (pan < -1) pan = -1;

                    SoundEffectInstance fxI = fx.CreateInstance();
                    fxI.Pitch = pitchModifier;
                    fxI.Volume = volume;
                    fxI.IsLooped = true;
                    fxI.Pan = pan;
                    fxI.Play();
                    soundsLooping.Add(fx);
                    instancesLooping.Add(fxI);
                }

            }
            else {
                // Called every frame for a moving source, this recomputes volume and pan on the
                // same instance so the loop follows the source.
                SoundEffectInstance fxI = instancesLooping.ElementAt(soundsLooping.IndexOf(fx));

                Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                float rad = relVec.LengthSquared() / 30f;
                float volume = 1.0f / (rad + 0.05f);
                volume *= Info.soundModifier;

                volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                volume *= Info.SFXVOLUME;
                volume *= volumeModifier / 100f;
                if (volume > 1) {
                    volume = 1;
                }

                if (volume < 0) {
                    volume = 0;
                }

                float pan = relVec.X / Info.panModifier;
                if (pan > 1) pan = 1;
                if (pan < -1) pan = -1;

                fxI.Pan = pan;
                fxI.Pitch = pitchModifier;
                fxI.Volume = volume;
            }
        }
    }
}
