/*
 * Resampling filter choice: NearestNeighbor, the zero default, or LowpassAntiAlias.
 */
namespace FluxJpeg.Core.Filtering
{
    public enum ResamplingFilters {
		NearestNeighbor,
		LowpassAntiAlias
	}
}
