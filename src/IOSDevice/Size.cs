using System.Globalization;

namespace IOSDevice
{
  /// <summary>
  /// A four-sided spacing value. While _allWidthHeight is true, all sides read from _pseudoWidth.
  /// Setting any single side clears that mode.
  /// </summary>
  internal struct Size
  {
    private bool _allWidthHeight;
    private int _width;
    private int _height;
    private int _pseudoWidth;
    private int _pseudoHeight;
    public static readonly Size Empty;

    public Size(int dimension)
    {
      _allWidthHeight = true;
      _width = _height = _pseudoWidth = _pseudoHeight = dimension;
    }

    /// <summary>
    /// Turns on the uniform mode when all four sides are equal. For example, (3,3,3,3) gives All ==
    /// 3.
    /// </summary>
    public Size(int height, int pseudoWidth, int pseudoHeight, int width)
    {
      _pseudoWidth  = pseudoWidth;
      _height       = height;
      _pseudoHeight = pseudoHeight;
      _width        = width;

      _allWidthHeight = (_pseudoWidth == _height && _pseudoWidth == _pseudoHeight && _pseudoWidth == _width);
    }

    static Size()
    {
      Empty = new Size(0);
    }

    /// <summary>
    /// Returns -1 when the sides differ. Setting All makes every side equal.
    /// </summary>
    public int All
    {
      get
      {
        if (_allWidthHeight)
        {
          return _pseudoWidth;
        }
        else
        {
          return -1;
        }
      }
      set
      {
        if (!_allWidthHeight || (_pseudoWidth != value))
        {
          _allWidthHeight = true;

          _width = _height = _pseudoWidth = _pseudoHeight = value;
        }
      }
    }

    public int Width
    {
      get
      {
        if (_allWidthHeight)
        {
          return _pseudoWidth;
        }
        else
        {
          return _width;
        }
      }
      set
      {
        // Turning off the uniform mode keeps the other stored sides, and they hold the old uniform
        // value.
        if (_allWidthHeight || (_width != value))
        {
          _allWidthHeight = false;

          _width = value;
        }
      }
    }

    public int Height
    {
      get
      {
        if (_allWidthHeight)
        {
          return _pseudoWidth;
        }
        else
        {
          return _height;
        }
      }
      set
      {
        if (_allWidthHeight || (_height != value))
        {
          _allWidthHeight = false;

          _height = value;
        }
      }
    }

    public int PseudoHeight
    {
      get
      {
        if (_allWidthHeight)
        {
          return _pseudoWidth;
        }
        else
        {
          return _pseudoHeight;
        }
      }
      set
      {
        if (_allWidthHeight || (_pseudoHeight != value))
        {
          _allWidthHeight = false;

          _pseudoHeight = value;
        }
      }
    }

    /// <summary>
    /// Always returns the stored field, because in uniform mode it holds the shared value.
    /// </summary>
    public int PseudoWidth
    {
      get
      {
        return _pseudoWidth;
      }
      set
      {
        if (_allWidthHeight || (_pseudoWidth != value))
        {
          _allWidthHeight = false;

          _pseudoWidth = value;
        }
      }
    }

    public int TotalHeight
    {
      get
      {
        return (Height + PseudoHeight);
      }
    }

    public int TotalWidth
    {
      get
      {
        return (PseudoWidth + Width);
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

    public static Size operator +(Size left, Size right)
    {
      return new Size(left.Height + right.Height, left.PseudoWidth + right.PseudoWidth, left.PseudoHeight + right.PseudoHeight, left.Width + right.Width);
    }

    public static Size operator -(Size left, Size right)
    {
      return new Size(left.Height - right.Height, left.PseudoWidth - right.PseudoWidth, left.PseudoHeight - right.PseudoHeight, left.Width - right.Width);
    }

    /// <summary>
    /// Compares the effective side values, not the uniform flag. So Size(2) equals Size(2,2,2,2).
    /// </summary>
    public static bool operator ==(Size left, Size right)
    {
      if (left.Height == right.Height && left.PseudoWidth == right.PseudoWidth && left.PseudoHeight == right.PseudoHeight)
        return (left.Width == right.Width);

      return false;
    }

    public static bool operator !=(Size left, Size right)
    {
      return !(left == right);
    }

    public override int GetHashCode()
    {
      return Height ^ RotateLeft(PseudoWidth, 8) ^ RotateLeft(PseudoHeight, 16) ^ RotateLeft(Width, 24);
    }

    /// <summary>
    /// count is taken modulo 32. A count of 0 gives a shift of 32, which C# masks to 0, so the
    /// result is value | value. The right shift is arithmetic and carries the sign bit in for
    /// negative values.
    /// </summary>
    public static int RotateLeft(int value, int count)
    {
      count %= 32;
      return value << count | value >> (32 - count);
    }

    public override string ToString()
    {
      return "{" + "Height=" + Height.ToString(CultureInfo.CurrentCulture) + ", " + "PseudoWidth=" + PseudoWidth.ToString(CultureInfo.CurrentCulture) + ", " + "PseudoHeight=" + PseudoHeight.ToString(CultureInfo.CurrentCulture) + ", " + "Width=" + Width.ToString(CultureInfo.CurrentCulture) + "}";
    }

    private void ClearAll()
    {
      All = 0;
    }

    private void ClearHeight()
    {
      Height = 0;
    }

    private void ClearWidth()
    {
      Width = 0;
    }

    private void ClearPseudoWidth()
    {
      PseudoWidth = 0;
    }

    private void ClearPseudoHeight()
    {
      PseudoHeight = 0;
    }
  }
}
