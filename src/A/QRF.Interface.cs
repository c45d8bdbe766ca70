namespace A {
	/// <summary>
	/// Represents a dictionary (map of keys and values) of string entries keyed by <see cref="A.RRF"/>.
	/// </summary>
	public interface QRF : System.Collections.ICollection {
		/// <summary>
		/// Gets a collection containing the keys in the <see cref="A.QRF"/>.
		/// </summary>
		System.Collections.ICollection Keys {
			// The order is not stated; do not assume it matches the order of Values.
			get;
		}

		/// <summary>
		/// Gets a collection containing the values in the <see cref="A.QRF"/>.
		/// </summary>
		System.Collections.ICollection Values {
			get;
		}

		/// <summary>
		/// Gets or sets the value of an entry in the <see cref="A.QRF"/>.
		/// </summary>
		/// <param name="key">The <see cref="A.RRF"/> entry whose value to get or set.</param>
		/// <returns>The value associated with the specified key.</returns>
		string this[A.RRF key] {
			// The exception for a missing key depends on the implementation, so use TryGetValue
			// when absence is expected.
			get;
			set;
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <param name="key">The key whose value to get.</param>
		/// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value.</param>
		/// <returns>true if the <see cref="A.QRF"/> contains an entry with the specified key; otherwise, false.</returns>
		bool TryGetValue(A.RRF key, out string value);

		/// <summary>
		/// Adds an entry with the specified key and value into the <see cref="A.QRF"/>.
		/// </summary>
		/// <param name="kind">The <see cref="A.RRF"/> key of the entry.</param>
		/// <param name="value">The value of the entry.</param>
		void Add(A.RRF kind, string value);

		/// <summary>
		/// Determines whether the <see cref="A.QRF"/> contains the specified key.
		/// </summary>
		/// <param name="key">The <see cref="A.RRF"/> key to locate in the <see cref="A.QRF"/>.</param>
		/// <returns>true if the A.QRF contains an entry with the specified key; otherwise, false.</returns>
		bool Contains(A.RRF key);

		/// <summary>
		/// Returns an <see cref="System.Collections.IDictionaryEnumerator"/> instance for the <see cref="A.QRF"/>.
		/// </summary>
		/// <returns>An <see cref="System.Collections.IDictionaryEnumerator"/> instance for the <see cref="A.QRF"/>.</returns>
		new System.Collections.IDictionaryEnumerator GetEnumerator();

		/// <summary>
		/// Removes an entry with the specified key in the <see cref="A.QRF"/>.
		/// </summary>
		/// <param name="key">The <see cref="A.RRF"/> key whose entry is to be removed.</param>
		void Remove(A.RRF key);
	}

	/// <summary>
	/// Represents the key of an entry in a <see cref="A.QRF"/>.
	/// </summary>
	/// <remarks>
	/// Some entries keep an older alias marked with an Obsolete attribute that names the
	/// entry to use instead.
	/// </remarks>
	public enum RRF {
		/// <summary>
		/// The title.
		/// </summary>
		I,

		/// <summary>
		/// Undocumented keys keep their positional values; inserting a member above any of them
		/// shifts every later value and breaks stored keys.
		/// </summary>
		Z,

		AB,

		BB,

		/// <summary>
		/// The location kind.
		/// </summary>
		CB,

		/// <summary>
		/// The comment.
		/// </summary>
		DB,

		EB,

		/// <summary>
		/// The composer.
		/// </summary>
		FB,

		GB,

		HB,

		IB,

		JB,

		KB,

		/// <summary>
		/// The series name.
		/// </summary>
		LB,

		/// <summary>
		/// The episode identifier.
		/// </summary>
		MB,

		NB,

		OB,

		PB,

		QB,

		RB,

		SB,

		TB,

		UB,

		VB,

		WB,

		XB,

		YB,

		ZB,

		AC,

		CC,

		/// <summary>
		/// Each obsolete alias shares its target's value, so both names compare equal and map to
		/// the same dictionary key; switching on both in one statement will not compile.
		/// </summary>
		[System.Obsolete("Use Title Instead.")]
		EC = I,

		[System.Obsolete("Use Comment Instead.")]
		FC = DB,

		[System.Obsolete("Use LocationKind Instead.")]
		GC = CB,

		[System.Obsolete("Use Composer Instead.")]
		HC = FB,

		[System.Obsolete("Use SeriesName Instead.")]
		IC = LB,

		[System.Obsolete("Use EpisodeId Instead.")]
		JC = MB
	}
}
