/*
 * Holds the IOSMedia items of one device, serving lookups by id or path with linear scans and
 * routing the IMediaList members to the base list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Brarodex.IOSDevice
{
	class Media : ZALRELIN.Device.DataItemList<IOSMedia, IMedia>, IMediaList, ICollection, IEnumerable, IDeviceEngineAPI
	{
		IOSDevice _device;

		public Media (IOSDevice d)
		{
			_device = d;
		}

		/// <summary>
		/// The id must be a boxed long; any other boxed type, even an int, makes the unboxing cast
		/// throw InvalidCastException.
		/// </summary>
		IMedia IMediaList.Find (object id)
		{
			return this.Find ((long)id);
		}

		public IOSMedia Find (long id)
		{
			foreach (IOSMedia i in (IEnumerable<IMedia>)this)
			{
				if (i.Id == id)
					return i;
			}

			return null;
		}

		public IMedia Find (string filepath)
		{
			foreach (IOSMedia i in (IEnumerable<IMedia>)this)
			{
				// string.Compare here is case-sensitive and culture-aware, so paths that differ
				// only in letter case do not match.
				if (string.Compare (i.Path, filepath) == 0)
					return i;
			}

			return null;
		}

		public IMedia CreateNewMedia (string filepath, ZALRELIN.Device.MediaCategoryType category)
		{
			IOSMedia m = new IOSMedia (_device, filepath, category);
			this.Add(m);
			return m;
		}
		
		public IOSDevice Device {
			get { return _device; }	
		}

		bool IMediaList.Contains (IMedia item)
		{
			return base.Contains (item);
		}

		void IMediaList.Clear ()
		{
			base.Clear ();
		}

		bool IMediaList.Remove (IMedia item)
		{
			return base.Remove (item);
		}

		void IMediaList.RemoveAt (int index)
		{
			base.RemoveAt (index);
		}

		IMedia IMediaList.this [int index]
		{
			get { return base [index]; }
		}
	}
}
