/*
 * Shows tutorial messages one at a time, each with an optional voiceover. text, voiceovers and
 * locations are parallel lists addressed by index. The first render loads the voice sounds and
 * plays the current voice, so next and previous work only after at least one render. Each message
 * is drawn with a one-pixel outline, and the colour scheme depends on how far across the screen it
 * sits.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Box2DX.Common;
using Microsoft.Xna.Framework;
using Box2DX.Dynamics;
using Microsoft.Xna.Framework.Graphics;

namespace BeeStruction
{
	[XmlRoot("TutorialText", IsNullable = true)]
	[Serializable]
	public class TutorialText
	{
		public List<String> text;
		public List<String> voiceovers;
		List<SoundEffect> voices;
		public List<Vector2> locations;
		public int index;

		public TutorialText()
		{
			index = 0;
		}

		bool initialized = false;

		/// <summary>
		/// Loads the voice sounds in voiceovers order, then plays the voice for the current index,
		/// which is 0 unless index was set first.
		/// </summary>
		public void init()
		{
			voices = new List<SoundEffect>();
			foreach (string voice in voiceovers)
			{
				voices.Add(Game.contentManager.Load<SoundEffect>(voice));
			}
			if (voiceovers.Count > 0)
				Game.soundManager.playVoice(voices.ElementAt(index));
		}

		/// <summary>
		/// Draws nothing once index reaches text.Count. The four copies shifted by one pixel form
		/// an outline around the text drawn last. locations must have an entry for each index
		/// shown.
		/// </summary>
		public void render(GameTime delta)
		{
			if (!initialized)
			{
				init();
				initialized = true;
			}

			if (index < text.Count)
			{
				// Above X 600 the text is black with a white outline. Above 100 it is red with a
				// black outline, and at 100 or less it is yellow with a black outline.
				if (locations.ElementAt(index).X > 600)
				{
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index)+new Vector2(1,0), Color.White);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index)+new Vector2(0,1), Color.White);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index)+new Vector2(-1,0), Color.White);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index)+new Vector2(0,-1), Color.White);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index), Color.Black);
				}
				else if (locations.ElementAt(index).X > 100)
				{
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(1, 0), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(0, 1), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(-1, 0), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(0, -1), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index), Color.Red);
				}
				else
				{
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(1, 0), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(0, 1), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(-1, 0), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index) + new Vector2(0, -1), Color.Black);
					Game.spriteBatch.DrawString(Game.koot, text.ElementAt(index), locations.ElementAt(index), new Color(255, 255, 0, 255));
				}
			}
		}

		/// <summary>
		/// Moving to the next message plays its voice only while a voice exists for the new index.
		/// </summary>
		public void next()
		{
			index++;
			// Past the last voice nothing more is played.
			if (index < voiceovers.Count)
				Game.soundManager.playVoice(voices.ElementAt(index));
		}

		/// <summary>
		/// Never moves below 0. It replays the voice at the resulting index through play rather
		/// than playVoice, so at index 0 it repeats the first voice.
		/// </summary>
		public void previous()
		{
			if (index > 0)
				index--;
			if (voiceovers.Count > 0)
				Game.soundManager.play(voices.ElementAt(index));
		}

		/// <summary>
		/// Only moves the index back to 0, without playing a voice.
		/// </summary>
		public void reset()
		{
			index = 0;
		}
	}
}
