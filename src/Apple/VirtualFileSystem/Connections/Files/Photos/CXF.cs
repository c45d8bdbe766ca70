using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.Helpers;
using System.Runtime.CompilerServices;

namespace Apple.VirtualFileSystem.Connections.Files.Photos
{
  internal struct CXF
  {
    public DXF[] adm;

    public EXF adn;

    public CXF(int count)
    {
      this.adm = UIG.I(count);
      this.adn = new EXF(count);
    }

    public int DataLength
    {
      set
      {
        this.adn.IB = value;
      }
    }

    public int IndexOffset
    {
      set
      {
        this.adn.DB = value;
      }
    }

    public void I(Stream output)
    {
      using (NNK writer = new NNK(new JSK(output)))
      {
        DXF[] entries = this.adm;
        int index = 0;
        while (index < entries.Length)
        {
          DXF entry = entries[index];
          entry.I(writer);
          index++;
        }
        this.adn.I(writer);
      }
    }

    public void Z(Stream input)
    {
      DXF entry = default(DXF);
      using (MNK reader = new MNK(new JSK(input)))
      {
        int footerSize = Marshal.SizeOf(typeof(EXF));
        input.Seek(-footerSize, SeekOrigin.End);
        this.adn.I(reader);
        input.Seek(this.adn.DB, SeekOrigin.Begin);
        List<DXF> list = new List<DXF>();
        // Entries are read only while data lies between the current position and the
        // footer.
        while (input.Length - input.Position > footerSize)
        {
          entry = default(DXF);
          entry.I(reader);
          list.Add(entry);
        }
        this.adm = list.ToArray();
      }
    }

    /// <summary>
    /// Total byte size is 12 per entry plus the 52-byte footer, so 3 entries give 36 + 52 = 88.
    /// </summary>
    public int AB => Marshal.SizeOf(typeof(DXF)) * this.adm.Length + Marshal.SizeOf(typeof(EXF));
  }
}
