/*
 * One index entry of three 32-bit fields, written and read in the same order, 12 bytes in all.
 */
namespace Apple.VirtualFileSystem.Connections.Files.Photos
{
  internal struct DXF
  {
    public int ado;

    public uint adp;

    public uint Z;

    public void I(NNK writer)
    {
      writer.CB(this.ado);
      writer.CB(this.adp);
      writer.CB(this.Z);
    }

    public void I(MNK reader)
    {
      this.ado = reader.JB();
      this.adp = reader.OB();
      this.Z = reader.OB();
    }
  }
}
