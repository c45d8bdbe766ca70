namespace ZALRELIN.Device.IOS.SMS {
	using System;
	using System.Collections.Generic;
	using ZALRELIN.Device.Base;

	internal sealed partial class SMSDB6 {
		/// <summary>
		/// Chats that have messages, as the thread query lists them (before GetThreads merges
		/// the ones with the same address).
		/// </summary>
		private const string ThreadCountQuerySql = "select count(distinct chat_id) from chat_message_join";

		/// <summary>
		/// Phone number of the device itself.
		/// </summary>
		private string ownNumber;

		/// <summary>
		/// The database of the device whose own phone number is ownNumber (empty when the device
		/// has none); see RemoveOwnNumber.
		/// </summary>
		public SMSDB6 (string dbPath, Version dbVersion, bool needCheckCreateDB, string ownNumber)
			: this (dbPath, dbVersion, needCheckCreateDB) {
			this.ownNumber = ownNumber;
		}

		public int GetThreadCount () {
			return Convert.ToInt32 (helper.ExecuteScalar (ThreadCountQuerySql));
		}

		/// <summary>
		/// A group chat can list the device's own handle among its members; the thread shows
		/// the others only. A thread of one number keeps it.
		/// </summary>
		private void RemoveOwnNumber (IOSThreadRecord record) {
			string[] numbers = record.numbers;
			if (string.IsNullOrEmpty (this.ownNumber) || numbers == null || numbers.Length < 2)
				return;
			var others = new List <string> ();
			foreach (string number in numbers) {
				if (!PhoneNumberUtils.compare (number, this.ownNumber, true))
					others.Add (number);
			}
			if (others.Count > 0 && others.Count < numbers.Length)
				record.numbers = others.ToArray ();
		}

		/// <summary>
		/// Order of the messages of a thread: oldest first, the lower id first at the same time.
		/// </summary>
		private static int TimeComparer (IOSSmsRecord x, IOSSmsRecord y) {
			int result = x.time.CompareTo (y.time);
			return result != 0 ? result : x.id.CompareTo (y.id);
		}
	}
}
