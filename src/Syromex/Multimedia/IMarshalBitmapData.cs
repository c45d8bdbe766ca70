namespace Syromex.Multimedia
{
    /// <summary>
    /// A picture as a media info server hands it over: 32-bit ARGB pixels, row after row.
    /// </summary>
    public interface IMarshalBitmapData
    {
        int Width { get; }

        int Height { get; }

        /// <summary>Bytes from the start of one row to the next.</summary>
        int Stride { get; }

        /// <summary>The pixels (Stride × Height bytes, each pixel as B, G, R, A).</summary>
        byte[] Data { get; }
    }
}
