/*
 * Holds display, effect and volume settings read from XML. Init copies the screen size and volumes
 * into the static Info values and switches the bloom and scrolling layers on the Game statics to
 * match.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace BeeStruction
{ 
    [Serializable]
    [XmlRootAttribute("Configuration", Namespace = null, IsNullable = true)]
    public class Configuration
    {
        public Vector2 screenSize = new Vector2(Info.SCREENX, Info.SCREENY);
        public bool fullscreen = false;

        public bool bloomOn = true;
        public bool scrollingBackgroundOn = true;

        public float SFXVolume = 1;
        public float MusicVolume = 1;
        public float VoiceVolume = 1;

        public Configuration()
        {
            
        }

        public void Init()
        {
            Info.SCREENX = (int)screenSize.X;
            Info.SCREENY = (int)screenSize.Y;
            Info.SFXVOLUME = SFXVolume;
            Info.MUSICVOLUME = MusicVolume;
            Info.VOICEVOLUME = VoiceVolume;

            // The null checks let Init run before the bloom component or the backgrounds exist
            // without failing, in which case those settings have no effect.
            if (Game.bloom != null)
            {
                Game.bloom.Enabled = bloomOn;
                Game.bloom.Visible = bloomOn;
            }

            if (Game.scrollingBackground != null)
            {
                Game.scrollingBackground.enabled = scrollingBackgroundOn;
                Game.scrollingForeground.enabled = scrollingBackgroundOn;
            }
        }
    }
}
