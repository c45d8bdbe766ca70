/*
 * Keeps a fixed catalog of image formats, built once and keyed by format id, and chooses which
 * formats a device gets. The device overload prefers the device's own CodecSpecs array, otherwise
 * falling back to an OS-version rule or a model-prefix table. The connection overload merges that
 * table with the ids the connection lists. Two lookups find a format by id or by nearest pixel
 * area. Some overloads return the catalog instances themselves and others return clones, so only
 * the clones may be changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Apple.Core.Images;
using Apple.DeviceModel.Types;
using Utility.StringUtils;
using Utility.VirtualFileSystem.Connections.Properties;
using Utility.VirtualFileSystem.Devices;
using Utilities.Diagnostics;
using Utilities.Path;
using Utilities.Wrappers;

namespace Apple.VirtualFileSystem.Connections.Files.Photos
{
  internal static class GXF
  {
    /// <summary>
    /// These three formats set no pixel size, so their area counts as zero when matching by size.
    /// </summary>
    private static FXF format4035 = new FXF
    {
      adr = 4035,
      ady = PixelFormat.Format16bppRgb555,
      adz = true
    };

    private static FXF format4036 = new FXF
    {
      adr = 4036,
      ady = PixelFormat.Format16bppRgb555,
      adz = true
    };

    private static FXF format4037 = new FXF
    {
      adr = 4037,
      ady = PixelFormat.Format16bppRgb555,
      adz = true
    };

    private static FXF format3041;

    private static FXF format3141;

    private static FXF format4040;

    private static FXF format4031;

    private static FXF format4032;

    private static FXF format4131;

    private static FXF format4132;

    private static FXF format4140;

    private static FXF format3301;

    private static FXF format3303;

    private static FXF format3305;

    private static FXF format3309;

    private static FXF format3311;

    private static FXF format3315;

    private static FXF format3319;

    private static Dictionary<int, FXF> formatsById;

    /// <summary>
    /// Runs once before first use. Every format set up here uses 16-bit RGB555 pixels and 28 extra
    /// bytes, and some add margins as HWF values.
    /// </summary>
    static GXF()
    {
      format3041 = new FXF
      {
        adr = 3041,
        adt = 75,
        ads = 75,
        adw = Color.Black,
        adu = new HWF(0, 0, 4, 4),
        adv = new HWF(0, 0, 1, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.AB,
        aec = 28
      };

      format3141 = new FXF
      {
        adr = 3141,
        adt = 150,
        ads = 150,
        adw = Color.Black,
        adu = new HWF(0, 0, 8, 8),
        adv = new HWF(0, 0, 2, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.AB,
        aec = 28
      };

      format4040 = new FXF
      {
        adr = 4040,
        adt = 166,
        ads = 166,
        adv = new HWF(0, 0, 2, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format4031 = new FXF
      {
        adr = 4031,
        adt = 120,
        ads = 120,
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format4032 = new FXF
      {
        adr = 4032,
        adt = 32,
        ads = 32,
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format4131 = new FXF
      {
        adr = 4131,
        adt = 240,
        ads = 240,
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format4132 = new FXF
      {
        adr = 4132,
        adt = 64,
        ads = 64,
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format4140 = new FXF
      {
        adr = 4140,
        adt = 332,
        ads = 332,
        adv = new HWF(0, 0, 4, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format3301 = new FXF
      {
        adr = 3301,
        adt = 22,
        ads = 22,
        adv = new HWF(0, 0, 2, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format3303 = new FXF
      {
        adr = 3303,
        adt = 22,
        ads = 22,
        adv = new HWF(0, 0, 2, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format3305 = new FXF
      {
        adr = 3305,
        adt = 32,
        ads = 32,
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format3309 = new FXF
      {
        adr = 3309,
        adt = 64,
        ads = 64,
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format3311 = new FXF
      {
        adr = 3311,
        adt = 78,
        ads = 78,
        adv = new HWF(0, 0, 2, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format3315 = new FXF
      {
        adr = 3315,
        adt = 128,
        ads = 128,
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      format3319 = new FXF
      {
        adr = 3319,
        adt = 157,
        ads = 157,
        adv = new HWF(0, 0, 3, 0),
        ady = PixelFormat.Format16bppRgb555,
        adx = GOK.BB,
        aec = 28
      };

      // All eighteen formats are registered under their own ids, so a lookup by id returns the
      // catalog instance.
      formatsById = new Dictionary<int, FXF>();
      formatsById[GXF.format4035.adr] = GXF.format4035;
      formatsById[GXF.format3041.adr] = GXF.format3041;
      formatsById[GXF.format3141.adr] = GXF.format3141;
      formatsById[GXF.format4040.adr] = GXF.format4040;
      formatsById[GXF.format4031.adr] = GXF.format4031;
      formatsById[GXF.format4032.adr] = GXF.format4032;
      formatsById[GXF.format4037.adr] = GXF.format4037;
      formatsById[GXF.format4140.adr] = GXF.format4140;
      formatsById[GXF.format4131.adr] = GXF.format4131;
      formatsById[GXF.format4132.adr] = GXF.format4132;
      formatsById[GXF.format4036.adr] = GXF.format4036;
      formatsById[GXF.format3301.adr] = GXF.format3301;
      formatsById[GXF.format3303.adr] = GXF.format3303;
      formatsById[GXF.format3305.adr] = GXF.format3305;
      formatsById[GXF.format3309.adr] = GXF.format3309;
      formatsById[GXF.format3311.adr] = GXF.format3311;
      formatsById[GXF.format3315.adr] = GXF.format3315;
      formatsById[GXF.format3319.adr] = GXF.format3319;
    }

    /// <summary>
    /// Starts from the model table, then adds each catalog format that the connection lists under
    /// /kern.photos.formats and that is not already present. Entries that don't parse, or whose ids
    /// aren't in the catalog, are skipped, and an exception on one entry is logged without stopping
    /// the rest. The result holds clones in the dictionary's value order.
    /// </summary>
    public static ICollection<FXF> I(string model, Version version, OYE connection)
    {
      Dictionary<int, FXF> dictionary = new Dictionary<int, FXF>();
      foreach (FXF item in GXF.I(model, version))
      {
        dictionary[item.adr] = item;
      }
      foreach (string entry in connection.EB("/kern.photos.formats"))
      {
        try
        {
          string text = RPK.Z(entry);
          int formatId;
          if (int.TryParse(text, out formatId))
          {
            if (!dictionary.ContainsKey(formatId))
            {
              FXF spec;
              if (formatsById.TryGetValue(formatId, out spec))
              {
                dictionary[formatId] = spec;
              }
            }
          }
        }
        catch (Exception ex)
        {
          VPK.I(string.Format("Error reading entry: {0}", ex.Message), UPK.Z);
        }
      }
      List<FXF> list = new List<FXF>(dictionary.Count);
      using (Dictionary<int, FXF>.ValueCollection.Enumerator enumerator = dictionary.Values.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          FXF current = enumerator.Current;
          list.Add(current.I());
        }
      }
      return list;
    }

    /// <summary>
    /// Picks a fixed list by model prefix, checked in order. It returns the catalog instances, not
    /// copies, so callers must not change them.
    /// </summary>
    public static ICollection<FXF> I(string model, Version version)
    {
      List<FXF> list = new List<FXF>();
      // For example, a model starting with "iPad2" skips this branch and gets 4035, 3041, 4040,
      // 4031 and 4032 from the next.
      if (model.StartsWith("iPad1"))
      {
        list.Add(GXF.format4036);
        list.Add(GXF.format3041);
        list.Add(GXF.format4040);
        list.Add(GXF.format4031);
        list.Add(GXF.format4032);
      }
      else if (model.StartsWith("iPad2"))
      {
        list.Add(format4035);
        list.Add(GXF.format3041);
        list.Add(GXF.format4040);
        list.Add(GXF.format4031);
        list.Add(GXF.format4032);
      }
      else if (model.StartsWith("iPhone4,") || model.StartsWith("iPad3,"))
      {
        list.Add(GXF.format4037);
        list.Add(GXF.format3141);
        list.Add(GXF.format4140);
        list.Add(GXF.format4031);
        list.Add(GXF.format4131);
        list.Add(GXF.format4132);
      }
      else if (model.StartsWith("iPhone3,"))
      {
        list.Add(format4035);
        list.Add(GXF.format3141);
        list.Add(GXF.format4031);
        list.Add(GXF.format4131);
      }
      else
      {
        list.Add(format4035);
        list.Add(GXF.format3141);
        list.Add(GXF.format4031);
        list.Add(GXF.format4131);
      }
      return list;
    }

    /// <summary>
    /// A CodecSpecs array on the device wins. Each dictionary entry in it becomes a format, and
    /// only those with Interlaced true are kept, so the list can be empty. Without the array, a
    /// device on OS major version 7 or later gets format 4035 alone, and older ones get the model
    /// table.
    /// </summary>
    public static ICollection<FXF> I(XYE device)
    {
      TQK codecSpecs;
      using (SBF properties = device.I)
      {
        codecSpecs = properties.Z("CodecSpecs");
      }
      RQK codecArray = codecSpecs.CB("IPodPhotoCodecArray", IAG.I);
      if (codecArray != null)
      {
        List<FXF> list = new List<FXF>();
        foreach (object item in codecArray)
        {
          TQK specProperties = item as TQK;
          if (specProperties != null)
          {
            FXF spec = FXF.I(specProperties);
            if (spec.adz)
            {
              list.Add(spec);
            }
          }
        }
        return list;
      }
      string model = device.I.Z;
      Version version = device.I.I;
      if (version.Major >= 7)
      {
        List<FXF> list2 = new List<FXF>();
        list2.Add(format4035);
        return list2;
      }
      return GXF.I(model, version);
    }

    /// <summary>
    /// Returns a clone of the catalog format whose width times height is closest to the requested
    /// area. An exact match stops the search, and among equal differences the first one met is
    /// kept. For 100x100 (area 10000), 3311 at 78x78 = 6084 wins with a difference of 3916, ahead
    /// of 3041 at 75x75 (4375) and 4031 at 120x120 (4400).
    /// </summary>
    public static FXF I(int width, int height)
    {
      int bestDifference = int.MaxValue;
      int area = height * width;
      FXF best = null;
      if (GXF.formatsById == null)
      {
        return null;
      }
      using (Dictionary<int, FXF>.Enumerator enumerator = GXF.formatsById.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          KeyValuePair<int, FXF> current = enumerator.Current;
          FXF candidate = current.Value.I();
          int difference = Math.Abs(candidate.adt * candidate.ads - area);
          if (difference == 0)
          {
            best = candidate;
            break;
          }
          if (difference >= bestDifference)
          {
            continue;
          }
          best = candidate;
          bestDifference = difference;
        }
      }
      return best;
    }

    /// <summary>
    /// Returns the catalog instance for the id, or null when the id is unknown. Changes to it
    /// affect every later caller.
    /// </summary>
    public static FXF I(int formatId)
    {
      FXF result = null;
      GXF.formatsById.TryGetValue(formatId, out result);
      return result;
    }
  }
}
