/*
 * Holds four side values and a flag for whether all are equal, so that All can report the shared
 * value or -1. Setting one side clears the flag, setting All restores it, and the four-value
 * constructor recomputes it, so arithmetic results are flagged correctly. Equality and hashing
 * read the side getters, so two paddings with the same sides compare equal however they were
 * built.
 */
namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// The inner spacing of a thumbnail format (inset, border), one value per side.
	/// While allSame is set, top holds the value for every side, and the Left, Right and Bottom
	/// getters return it.
	/// </summary>
	public struct Padding
	{
		private bool allSame;
		private int top;
		private int left;
		private int right;
		private int bottom;
		public static readonly Padding Empty;
		public Padding(int all)
		{
			this.allSame = true;
			this.top = (this.left = (this.right = (this.bottom = all)));
		}
		public Padding(int left, int top, int right, int bottom)
		{
			this.top = top;
			this.left = left;
			this.right = right;
			this.bottom = bottom;
			// Recomputed from the values: new Padding(2,2,2,2) is flagged the same as new
			// Padding(2).
			this.allSame = (this.top == this.left && this.top == this.right && this.top == this.bottom);
		}
		static Padding()
		{
			Padding.Empty = new Padding(0);
		}
		/// <summary>
		/// Returns -1 when the sides differ; setting writes all four fields and flags them as equal
		/// again.
		/// </summary>
		public int All
		{
			get
			{
				if (!this.allSame)
				{
					return -1;
				}
				return this.top;
			}
			set
			{
				if (!this.allSame || this.top != value)
				{
					this.allSame = true;
					this.top = (this.left = (this.right = (this.bottom = value)));
				}
			}
		}
		public int Bottom
		{
			get
			{
				if (this.allSame)
				{
					return this.top;
				}
				return this.bottom;
			}
			set
			{
				// While the flag is set, the other fields already hold the shared value, so
				// clearing it here leaves Left, Right and Top unchanged.
				if (this.allSame || this.bottom != value)
				{
					this.allSame = false;
					this.bottom = value;
				}
			}
		}
		public int Left
		{
			get
			{
				if (!this.allSame)
				{
					return this.left;
				}
				return this.top;
			}
			set
			{
				if (this.allSame || this.left != value)
				{
					this.allSame = false;
					this.left = value;
				}
			}
		}
		public int Right
		{
			get
			{
				if (this.allSame)
				{
					return this.top;
				}
				return this.right;
			}
			set
			{
				if (this.allSame || this.right != value)
				{
					this.allSame = false;
					this.right = value;
				}
			}
		}
		/// <summary>
		/// Read straight from the field, since top holds the shared value while the flag is set.
		/// </summary>
		public int Top
		{
			get
			{
				return this.top;
			}
			set
			{
				if (this.allSame || this.top != value)
				{
					this.allSame = false;
					this.top = value;
				}
			}
		}
		public int Horizontal
		{
			get
			{
				return this.Left + this.Right;
			}
		}
		public int Vertical
		{
			get
			{
				return this.Top + this.Bottom;
			}
		}
		public static Padding Add(Padding p1, Padding p2)
		{
			return p1 + p2;
		}
		public static Padding Subtract(Padding p1, Padding p2)
		{
			return p1 - p2;
		}
		public override bool Equals(object other)
		{
			return other is Padding && (Padding)other == this;
		}
		/// <summary>
		/// Built through the four-value constructor: Padding(1) + Padding(2,1,1,1) gives (3,2,2,2),
		/// whose sides differ, so All reads -1.
		/// </summary>
		public static Padding operator +(Padding p1, Padding p2)
		{
			return new Padding(p1.Left + p2.Left, p1.Top + p2.Top, p1.Right + p2.Right, p1.Bottom + p2.Bottom);
		}
		public static Padding operator -(Padding p1, Padding p2)
		{
			return new Padding(p1.Left - p2.Left, p1.Top - p2.Top, p1.Right - p2.Right, p1.Bottom - p2.Bottom);
		}
		public static bool operator ==(Padding p1, Padding p2)
		{
			return p1.Left == p2.Left && p1.Top == p2.Top && p1.Right == p2.Right && p1.Bottom == p2.Bottom;
		}
		public static bool operator !=(Padding p1, Padding p2)
		{
			return !(p1 == p2);
		}
		public override int GetHashCode()
		{
			// Each side is rotated by a different amount before the XOR, so equal values on
			// different sides don't cancel out.
			return this.Left ^ Padding.RotateLeft(this.Top, 8) ^ Padding.RotateLeft(this.Right, 16) ^ Padding.RotateLeft(this.Bottom, 24);
		}
		/// <summary>
		/// Rotating 1 by 8 gives 256; a count of 0 shifts right by 32, which C# masks to 0, so the
		/// value comes back unchanged.
		/// </summary>
		public static int RotateLeft(int value, int count)
		{
			count %= 32;
			return value << count | value >> 32 - count;
		}
		/// <summary>
		/// Each Reset method goes through its setter, so the single-side ones clear the equal flag
		/// and ResetAll sets it.
		/// </summary>
		private void ResetAll()
		{
			this.All = 0;
		}
		private void ResetBottom()
		{
			this.Bottom = 0;
		}
		private void ResetLeft()
		{
			this.Left = 0;
		}
		private void ResetRight()
		{
			this.Right = 0;
		}
		private void ResetTop()
		{
			this.Top = 0;
		}
	}
}
