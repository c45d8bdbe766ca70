/*
 * Holds four edge distances plus a uniform flag; while the flag is set, top alone counts and Left,
 * Right and Bottom read it. Setting All makes the spacing uniform, and setting any single edge
 * clears the flag and writes only that field, leaving the others at their stored values.
 * Arithmetic, equality and hashing go through the edge properties, so equal edges compare and hash
 * alike whatever the flag.
 */
using System.Globalization;

namespace A
{
    internal struct EdgeSpacing
    {
        /// <summary>
        /// When true, the Left, Right and Bottom getters ignore their own fields and return top.
        /// </summary>
        private bool uniform;
        private int top;
        private int left;
        private int right;
        private int bottom;

        /// <summary>
        /// Built by the static constructor as a uniform zero; default(EdgeSpacing) has the flag
        /// false, yet == finds the two equal since every edge reads zero.
        /// </summary>
        public static readonly EdgeSpacing Empty;

        public EdgeSpacing(int all)
        {
            uniform = true;
            top = left = right = bottom = all;
        }

        public EdgeSpacing(int left, int top, int right, int bottom)
        {
            this.top = top;
            this.left = left;
            this.right = right;
            this.bottom = bottom;

            // Example: (2, 2, 2, 2) is uniform and All returns 2, while (1, 2, 2, 2) is not and
            // All returns -1.
            uniform = ((this.top == this.left) && (this.top == this.right) && (this.top == this.bottom));
        }

        static EdgeSpacing()
        {
            Empty = new EdgeSpacing(0);
        }

        #region Properties --------------------------------------------------------

        public int All
        {
            get
            {
                // Also reached when all four edges match but were set one by one: new
                // EdgeSpacing(5) followed by Left = 5 gives All == -1.
                if (!uniform)
                {
                    return -1;
                }
                else
                {
                    return top;
                }
            }

            set
            {
                // Writes all four fields, not just top, so a later single-edge setter can clear
                // the flag without exposing stale values.
                if (!uniform || top != value)
                {
                    uniform = true;
                    top = left = right = bottom = value;
                }
            }
        }

        public int Bottom
        {
            get
            {
                if (uniform)
                {
                    return top;
                }
                else
                {
                    return bottom;
                }
            }

            set
            {
                // Clearing the flag is sound because every path that sets it also wrote the same
                // value into all four fields.
                if (uniform || bottom != value)
                {
                    uniform = false;
                    bottom = value;
                }
            }
        }

        public int Left
        {
            get
            {
                if (uniform)
                {
                    return top;
                }
                else
                {
                    return left;
                }
            }

            set
            {
                if (uniform || left != value)
                {
                    uniform = false;
                    left = value;
                }
            }
        }

        public int Right
        {
            get
            {
                if (uniform)
                {
                    return top;
                }
                else
                {
                    return right;
                }
            }

            set
            {
                if (uniform || right != value)
                {
                    uniform = false;
                    right = value;
                }
            }
        }

        public int Top
        {
            get
            {
                return top;
            }

            set
            {
                if (uniform || top != value)
                {
                    uniform = false;
                    top = value;
                }
            }
        }

        public int Horizontal
        {
            get
            {
                return (Left + Right);
            }
        }

        public int Vertical
        {
            get
            {
                return (Top + Bottom);
            }
        }

        #endregion

        #region Methods -----------------------------------------------------------

        public static EdgeSpacing Add(EdgeSpacing first, EdgeSpacing second)
        {
            return HIG.I(first, second);
        }

        public static EdgeSpacing Subtract(EdgeSpacing first, EdgeSpacing second)
        {
            return GIG.I(first, second);
        }

        public override bool Equals(object other)
        {
            return
                (other is EdgeSpacing) &&
                (this == (EdgeSpacing)other);
        }

        #endregion

        #region Operators ---------------------------------------------------------

        /// <summary>
        /// The four-argument constructor recomputes the flag: (1, 2, 3, 4) + (1, 1, 1, 1) gives (2,
        /// 3, 4, 5); sums wrap on overflow in the default unchecked context.
        /// </summary>
        public static EdgeSpacing operator +(EdgeSpacing first, EdgeSpacing second)
        {
            return new EdgeSpacing(
                first.Left + second.Left,
                first.Top + second.Top,
                first.Right + second.Right,
                first.Bottom + second.Bottom);
        }

        public static EdgeSpacing operator -(EdgeSpacing first, EdgeSpacing second)
        {
            return new EdgeSpacing(
                first.Left - second.Left,
                first.Top - second.Top,
                first.Right - second.Right,
                first.Bottom - second.Bottom);
        }

        public static bool operator ==(EdgeSpacing first, EdgeSpacing second)
        {
            return
                (first.Left == second.Left) &&
                (first.Top == second.Top) &&
                (first.Right == second.Right) &&
                (first.Bottom == second.Bottom);
        }

        public static bool operator !=(EdgeSpacing first, EdgeSpacing second)
        {
            return
                !(first == second);
        }

        #endregion

        /// <summary>
        /// Each edge lands in a different byte position before XOR, so Left = 1 and Top = 1 give 1
        /// ^ 256 = 257 instead of cancelling; it reads the same properties as ==, so equal values
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return
                Left ^
                Rotate(Top, 8) ^
                Rotate(Right, 16) ^
                Rotate(Bottom, 24);
        }

        public static int Rotate(int value, int bits)
        {
            // Example: Rotate(1, 8) is 256; with bits 0 the shift count 32 is masked to 0, so the
            // value comes back unchanged, and >> on a negative int fills from the left with ones.
            bits %= 32;
            return ((value << bits) | (value >> (32 - bits)));
        }

        public override string ToString()
        {
            // Lists Left, Top, Right and Bottom in that order under the labels A, R, G and B.
            return
                "A=" + Left.ToString(CultureInfo.CurrentCulture) +
                " R=" + Top.ToString(CultureInfo.CurrentCulture) +
                " G=" + Right.ToString(CultureInfo.CurrentCulture) +
                " B=" + Bottom.ToString(CultureInfo.CurrentCulture);
        }
    }
}
