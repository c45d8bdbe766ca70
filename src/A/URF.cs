/*
 * Builds a fixed, indexed list of the media categories a device reports. The constructor reads the
 * device's category flags through the owning TRF, keeps each known flag that is fully set, and
 * gives each a position and a title from GetTitle. Nothing adds to or removes from the list after
 * construction, so Count, the indexer and enumeration stay stable.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;

using ZALRELIN = WPTab.Multimedia;

namespace A
{
	/// <summary>
	/// Read-only collection of category entries; every member reads from items.
	/// </summary>
	internal class URF : YXH, ICollection, IEnumerable
	{
		/// <summary>
		/// Used only in the constructor, to reach the device's category flags.
		/// </summary>
		private TRF owner;

		private List<ZXH> items;

		public URF(TRF device)
		{
			items = new List<ZXH>();
			owner = device;
			List<ZALRELIN.Device.MediaCategoryType> list = new List<ZALRELIN.Device.MediaCategoryType>();
			// A flag counts only when all of its bits are set in nB.
			ZALRELIN.Device.MediaCategoryType nB = owner.PS.SC.NHB;
			// Flags are tested in a fixed order, Music through System, and that order sets each
			// entry's position.
			if ((nB & ZALRELIN.Device.MediaCategoryType.Music) == ZALRELIN.Device.MediaCategoryType.Music)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.Music);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.TV) == ZALRELIN.Device.MediaCategoryType.TV)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.TV);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.MusicPodcasts) == ZALRELIN.Device.MediaCategoryType.MusicPodcasts)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.MusicPodcasts);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.VideoPodcasts) == ZALRELIN.Device.MediaCategoryType.VideoPodcasts)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.VideoPodcasts);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.VideoMovies) == ZALRELIN.Device.MediaCategoryType.VideoMovies)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.VideoMovies);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.MusicRingtones) == ZALRELIN.Device.MediaCategoryType.MusicRingtones)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.MusicRingtones);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.VideoTVShows) == ZALRELIN.Device.MediaCategoryType.VideoTVShows)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.VideoTVShows);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.MusicPlaylists) == ZALRELIN.Device.MediaCategoryType.MusicPlaylists)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.MusicPlaylists);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.MusicAll) == ZALRELIN.Device.MediaCategoryType.MusicAll)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.MusicAll);
			}
			if ((nB & ZALRELIN.Device.MediaCategoryType.System) == ZALRELIN.Device.MediaCategoryType.System)
			{
				list.Add(ZALRELIN.Device.MediaCategoryType.System);
			}
			// Positions start at 0 and have no gaps: a device reporting only TV and MusicAll gets
			// TV at 0 and MusicAll at 1.
			int num = 0;
			foreach (ZALRELIN.Device.MediaCategoryType item in list)
			{
				items.Add(new VRF(num++, GetTitle(item), item));
			}
		}

		/// <summary>
		/// Each category has two strings that BJN.I combines; a category with no case leaves text2
		/// empty and the title stays empty.
		/// </summary>
		private string GetTitle(ZALRELIN.Device.MediaCategoryType category)
		{
			string text = string.Empty;
			string text2 = string.Empty;
			string empty = string.Empty;
			switch (category)
			{
			case ZALRELIN.Device.MediaCategoryType.Music:
				text2 = VZF.I(35079);
				empty = VZF.I(35114);
				break;
			case ZALRELIN.Device.MediaCategoryType.TV:
				text2 = VZF.I(35125);
				empty = VZF.I(35160);
				break;
			case ZALRELIN.Device.MediaCategoryType.MusicPodcasts:
				text2 = VZF.I(35173);
				empty = VZF.I(35212);
				break;
			case ZALRELIN.Device.MediaCategoryType.VideoTVShows:
				text2 = VZF.I(35229);
				empty = VZF.I(35272);
				break;
			case ZALRELIN.Device.MediaCategoryType.VideoPodcasts:
				text2 = VZF.I(35293);
				empty = VZF.I(35332);
				break;
			case ZALRELIN.Device.MediaCategoryType.MusicRingtones:
				text2 = VZF.I(35349);
				empty = VZF.I(35394);
				break;
			case ZALRELIN.Device.MediaCategoryType.VideoMovies:
				text2 = VZF.I(35419);
				empty = VZF.I(35456);
				break;
			case ZALRELIN.Device.MediaCategoryType.MusicPlaylists:
				text2 = VZF.I(35473);
				empty = VZF.I(35518);
				break;
			case ZALRELIN.Device.MediaCategoryType.MusicAll:
				text2 = VZF.I(35541);
				empty = VZF.I(24312);
				break;
			case ZALRELIN.Device.MediaCategoryType.System:
				text2 = VZF.I(35576);
				empty = VZF.I(35619);
				break;
			}
			if (!string.IsNullOrEmpty(text2))
			{
				text = BJN.I(text2, empty);
			}
			return text;
		}

		public bool I(ZXH item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// IndexerName gives the indexer the name Z; an out-of-range index throws from the inner
		/// List.
		/// </summary>
		[IndexerName("Z")]
		public ZXH this[int index]
		{
			get
			{
				return items[index];
			}
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}

		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The lock object is the inner list itself.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return items;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
