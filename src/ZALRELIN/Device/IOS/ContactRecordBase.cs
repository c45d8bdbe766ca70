/*
 * Common base for device contact records. It holds the numeric id, the record type and the
 * dictionary exchanged with the device, plus the string keys that address a record. FromNode
 * checks its input, stores the key through RefreshKey (which lets subclasses parse ids from it),
 * reads the record type and keeps the node. ToDictionary later writes into that same dictionary,
 * so entries the code does not know are kept. ToPair picks the key and payload for insert, update
 * or delete.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public abstract class ContactRecordBase : DataRecord
	{
		public int id;
		public ContactRecordType recordType;
		/// <summary>
		/// Holds the last node received or a fresh dictionary; subclasses add their fields to it,
		/// so unknown device entries pass through unchanged.
		/// </summary>
		private NSDictionary providedDictionary;
		private string keyAdd;
		private string keyModify;

		public ContactRecordBase()
		{
			id = 0;
		}
		public ContactRecordBase(ContactRecordType recordType)
			: this()
		{
			this.recordType = recordType;
			providedDictionary = new NSDictionary();
			providedDictionary.Add(ContactProtocols.RecordEntityNameKey, ContactProtocols.GetRecordType(recordType));
		}

		public string KeyAdd
		{
			get
			{
				// Created lazily once and then reused, so repeated Insert pairs for one record
				// share a key.
				if (string.IsNullOrEmpty(keyAdd))
				{
					keyAdd = GeneralKey();
				}
				return keyAdd;
			}
		}
		public string KeyModify
		{
			get
			{
				return keyModify;
			}
			set
			{
				keyModify = value;
			}
		}
		public static string GeneralKey()
		{
			// Yields a braced GUID string, 38 characters in all.
			return "{" + Guid.NewGuid().ToString() + "}";
		}

		public void RefreshKey(string keyStr)
		{
			keyModify = keyStr;
			RefreshKeyString(keyStr);
		}
		protected abstract void RefreshKeyString(string keyStr);

		public virtual void FromNode(string keyStr, NSDictionary node)
		{
			if (string.IsNullOrEmpty(keyStr))
			{
				throw new ArgumentNullException("keyStr");
			}
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			RefreshKey(keyStr);
			var rdtStr = NSDictionary.TryGetString(node, ContactProtocols.RecordEntityNameKey);
			if (!string.IsNullOrEmpty(rdtStr))
			{
				recordType = ContactProtocols.GetRecordType(rdtStr);
			}
			// Kept by reference, so later ToDictionary calls modify the caller's dictionary.
			providedDictionary = node;
		}

		public KeyValuePair<string, object> ToPair(DataItemState state)
		{
			switch (state)
			{
				case DataItemState.Insert:
					return new KeyValuePair<string, object>(KeyAdd, this.ToDictionary());
				case DataItemState.Update:
					return new KeyValuePair<string, object>(KeyModify, this.ToDictionary());
				case DataItemState.Delete:
					// Delete sends the key with an empty parameter payload. Update and Delete use
					// KeyModify, which only RefreshKey or the setter assign.
					return new KeyValuePair<string, object>(KeyModify, ContactProtocols.EmptyParameterString);
			}
			throw new NotSupportedException();
		}
		protected virtual NSDictionary ToDictionary()
		{
			if (providedDictionary == null)
			{
				providedDictionary = new NSDictionary();
			}
			NSDictionary.TrySetValue(providedDictionary, ContactProtocols.RecordEntityNameKey, ContactProtocols.GetRecordType(recordType));
			return providedDictionary;
		}
	}
}
