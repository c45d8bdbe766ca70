/*
 * Public read-only contract of 26 properties: ten strings, twelve bools, and one each of XYE, FYF,
 * Color and TimeSpan. Callers can only read these values, so anything that changes them must do so
 * through the implementing type.
 */
namespace A {
	public interface GYF {
    XYE TFB {
      get;
    }

    /// <summary>
    /// FYF is the six-valued enum declared in this document, ranging from 0 to 5.
    /// </summary>
    FYF VEB {
      get;
    }

    string WEB {
      get;
    }

    string MBB {
      get;
    }

    string XEB {
      get;
    }

    string YEB {
      get;
    }

    string ZEB {
      get;
    }

    string AFB {
      get;
    }

    System.Drawing.Color BFB {
      get;
    }

    bool KFB {
      get;
    }

    bool LFB {
      get;
    }

    string NFB {
      get;
    }

    string UEB {
      get;
    }

    bool DFB {
      get;
    }

    bool SFB {
      get;
    }

    string PFB {
      get;
    }

    System.TimeSpan QFB {
      get;
    }

    bool EFB {
      get;
    }

    bool FFB {
      get;
    }

    bool GFB {
      get;
    }

    bool HFB {
      get;
    }

    bool IFB {
      get;
    }

    bool MFB {
      get;
    }

    bool FX {
      get;
    }

    bool JFB {
      get;
    }

    string RFB {
      get;
    }
  }
}
