/*
 * Chooses block upsampling: BoxFilter, the zero default, or Interpolate.
 */
namespace FluxJpeg.Core.Decoder
{
    public enum BlockUpsamplingMode
    {
        BoxFilter,
        Interpolate
    }
}
