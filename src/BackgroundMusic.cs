/*
 * Crossfades a set of looping music tracks so that only the chosen song is heard. loadAssets must
 * run first, because it fills the sound lists that setSong and update read. Each update restarts
 * every loop through the sound manager, at a volume of that loop's entry in fades times the music
 * volume, and then calls fade. fade raises the chosen song's entry and lowers all the others.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BeeStruction
{
	[XmlRoot("BackgroundMusic", IsNullable = true)]
	[Serializable]
	public class BackgroundMusic
	{
		public List<String> loopAssets;
		public List<String> introAssets;
		public List<float> fades;
		List<SoundEffect> loops;
		List<SoundEffect> intros;
		public int songPlaying;
		bool introPlayed = true;

		public BackgroundMusic()
		{
		}

		/// <summary>
		/// Loads one sound per asset name in list order, so loops[i] lines up with loopAssets[i]
		/// and with fades[i].
		/// </summary>
		public void loadAssets()
		{
			loops = new List<SoundEffect>();
			intros = new List<SoundEffect>();
			foreach (string asset in loopAssets)
			{
				loops.Add(Game.contentManager.Load<SoundEffect>(asset));
			}
			foreach (string asset in introAssets)
			{
				intros.Add(Game.contentManager.Load<SoundEffect>(asset));
			}
		}

		public void setSong(int song)
		{
			// Out-of-range values are ignored.
			if (song >= 0 && song < loops.Count)
			{
				songPlaying = song;
			}
		}

		/// <summary>
		/// Each loop index reads the fades entry at the same index, so fades needs at least as many
		/// entries as there are loops.
		/// </summary>
		public void update(GameTime delta)
		{
			if (!introPlayed)
			{
				int i = 0;
				foreach(SoundEffect sfx in intros)
				{
					i++;
				}
				introPlayed = true;
			}
			else
			{
				int i = 0;
				foreach (SoundEffect sfx in loops)
				{
					Game.soundManager.loopAt(sfx, 0, fades.ElementAt(i) * Info.MUSICVOLUME, 0);
					i++;
				}
			}
			fade();
		}

		public List<SoundEffect> getLoops()
		{
			return loops;
		}

		/// <summary>
		/// The chosen song grows by f*1.001+0.0001 up to a cap of 0.5: 0 becomes 0.0001, then about
		/// 0.0002. Every other entry shrinks to 90% per call: 0.5 becomes 0.45, then 0.405.
		/// </summary>
		public void fade()
		{
			for (int i = 0; i < fades.Count; i++)
			{
				if (i == songPlaying)
				{
					float f = fades.ElementAt(i);
					fades.RemoveAt(i);
					f = Math.Min(.5f, f * 1.001f + .0001f);
					fades.Insert(i, f);
				}
				else
				{
					float f = fades.ElementAt(i);
					fades.RemoveAt(i);
					f = Math.Max(0, f * .9f);
					fades.Insert(i, f);
				}
			}
		}
	}
}
