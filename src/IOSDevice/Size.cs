/*
 * Stores four integer sides with a flag that marks them as all equal. Getters resolve that mode,
 * so arithmetic, equality, hashing and text all read sides through the getters and give the same
 * result whichever way a value was built.
 */
using System.Globalization;

namespace IOSDevice
{
  /// <summary>
  /// A four-sided spacing value. While _all is true, all sides read from _top.
  /// Setting any single side clears that mode.
  /// </summary>
  internal struct Size
  {
    private bool _all;
    private int _bottom;
    private int _left;
    private int _top;
    private int _right;
    public static readonly Size Empty;

    public Size(int all)
    {
      _all = true;
      _bottom = _left = _top = _right = all;
    }

    public Size(int left, int top, int right, int bottom)
    {
      _top    = top;
      _left   = left;
      _right  = right;
      _bottom = bottom;

      // Recomputes the mode from the values, so Size(3,3,3,3) is in all-equal mode just like
      // Size(3).
      _all = (_top == _left && _top == _right && _top == _bottom);
    }

    static Size()
    {
      Empty = new Size(0);
    }

    /// <summary>
    /// Returns -1 when the sides differ, so -1 cannot be told apart from a uniform value of -1.
    /// </summary>
    public int All
    {
      get
      {
        if (_all)
        {
          return _top;
        }
        else
        {
          return -1;
        }
      }
      set
      {
        // Skips the write when the value is already uniform and equal.
        if (!_all || (_top != value))
        {
          _all = true;

          _bottom = _left = _top = _right = value;
        }
      }
    }

    public int Bottom
    {
      get
      {
        if (_all)
        {
          return _top;
        }
        else
        {
          return _bottom;
        }
      }
      set
      {
        // Leaving all-equal mode keeps the other stored sides, which in that mode already equal
        // _top.
        if (_all || (_bottom != value))
        {
          _all = false;

          _bottom = value;
        }
      }
    }

    public int Left
    {
      get
      {
        if (_all)
        {
          return _top;
        }
        else
        {
          return _left;
        }
      }
      set
      {
        if (_all || (_left != value))
        {
          _all = false;

          _left = value;
        }
      }
    }

    public int Right
    {
      get
      {
        if (_all)
        {
          return _top;
        }
        else
        {
          return _right;
        }
      }
      set
      {
        if (_all || (_right != value))
        {
          _all = false;

          _right = value;
        }
      }
    }

    /// <summary>
    /// The getter ignores the mode because _top is the value every side reads in all-equal mode.
    /// </summary>
    public int Top
    {
      get
      {
        return _top;
      }
      set
      {
        if (_all || (_top != value))
        {
          _all = false;

          _top = value;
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

    public static Size Add(Size left, Size right)
    {
      return left + right;
    }

    public static Size Subtract(Size left, Size right)
    {
      return left - right;
    }

    public override bool Equals(object other)
    {
      return (other is Size) ? ((Size)other == this) : false;
    }

    /// <summary>
    /// Each side is added through its getter, and the result's mode is recomputed. Size(2) +
    /// Size(1,1,1,1) gives Size(3,3,3,3), which is in all-equal mode.
    /// </summary>
    public static Size operator +(Size left, Size right)
    {
      return new Size(left.Left + right.Left, left.Top + right.Top, left.Right + right.Right, left.Bottom + right.Bottom);
    }

    public static Size operator -(Size left, Size right)
    {
      return new Size(left.Left - right.Left, left.Top - right.Top, left.Right - right.Right, left.Bottom - right.Bottom);
    }

    /// <summary>
    /// Compares resolved sides, so Size(5) == Size(5,5,5,5) even if their stored flags differ.
    /// </summary>
    public static bool operator ==(Size left, Size right)
    {
      if (left.Left == right.Left && left.Top == right.Top && left.Right == right.Right)
        return (left.Bottom == right.Bottom);

      return false;
    }

    public static bool operator !=(Size left, Size right)
    {
      return !(left == right);
    }

    /// <summary>
    /// Each side is shifted into a different byte position. Size(1) hashes to 1 ^ 256 ^ 65536 ^
    /// 16777216.
    /// </summary>
    public override int GetHashCode()
    {
      return Left ^ RotateLeft(Top, 8) ^ RotateLeft(Right, 16) ^ RotateLeft(Bottom, 24);
    }

    /// <summary>
    /// RotateLeft(1, 8) gives 256 | (1 &gt;&gt; 24) = 256. With a count of 0, the shift by 32 is
    /// masked to 0 by C#, so the value is returned unchanged.
    /// </summary>
    public static int RotateLeft(int value, int count)
    {
      count %= 32;
      return value << count | value >> (32 - count);
    }

    public override string ToString()
    {
      return "{" + "Height=" + Left.ToString(CultureInfo.CurrentCulture) + ", " + "PseudoWidth=" + Top.ToString(CultureInfo.CurrentCulture) + ", " + "PseudoHeight=" + Right.ToString(CultureInfo.CurrentCulture) + ", " + "Width=" + Bottom.ToString(CultureInfo.CurrentCulture) + "}";
    }

    private void ClearAll()
    {
      All = 0;
    }

    private void ClearLeft()
    {
      Left = 0;
    }

    private void ClearBottom()
    {
      Bottom = 0;
    }

    private void ClearTop()
    {
      Top = 0;
    }

    private void ClearRight()
    {
      Right = 0;
    }
  }
}
