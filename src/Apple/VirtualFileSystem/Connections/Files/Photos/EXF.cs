/*
 * Footer of the photo index: thirteen 32-bit fields, written and read in declaration order, 52
 * bytes in all. Any added field must go into both methods at the same place, or CXF.Z will misread
 * the footer.
 */
namespace Apple.VirtualFileSystem.Connections.Files.Photos
{
  internal struct EXF
  {
    public int adq;

    public int Z;

    public int AB;

    /// <summary>
    /// Set only by the constructor or by reading, so a footer keeps the count it was built or read
    /// with.
    /// </summary>
    private int entryCount;

    public int CB;

    public int DB;

    public int EB;

    public int FB;

    public int GB;

    public int HB;

    public int IB;

    public int JB;

    public int KB;

    /// <summary>
    /// Gives every field except the entry count a constant default. CXF's IndexOffset and
    /// DataLength setters later overwrite DB and IB.
    /// </summary>
    public EXF(int count)
    {
      this.adq = 0;
      this.Z = 32;
      this.AB = 0;
      this.entryCount = count;
      this.CB = 12;
      this.DB = 0;
      this.EB = 0;
      this.FB = 0;
      this.GB = 0;
      this.HB = 105;
      this.IB = 0;
      this.JB = 2;
      this.KB = 1768780904;
    }

    public void I(MNK reader)
    {
      this.adq = reader.JB();
      this.Z = reader.JB();
      this.AB = reader.JB();
      this.entryCount = reader.JB();
      this.CB = reader.JB();
      this.DB = reader.JB();
      this.EB = reader.JB();
      this.FB = reader.JB();
      this.GB = reader.JB();
      this.HB = reader.JB();
      this.IB = reader.JB();
      this.JB = reader.JB();
      this.KB = reader.JB();
    }

    public void I(NNK writer)
    {
      writer.CB(this.adq);
      writer.CB(this.Z);
      writer.CB(this.AB);
      writer.CB(this.entryCount);
      writer.CB(this.CB);
      writer.CB(this.DB);
      writer.CB(this.EB);
      writer.CB(this.FB);
      writer.CB(this.GB);
      writer.CB(this.HB);
      writer.CB(this.IB);
      writer.CB(this.JB);
      writer.CB(this.KB);
    }
  }
}
