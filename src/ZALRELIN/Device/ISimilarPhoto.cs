namespace ZALRELIN.Device
{
    /// <summary>
    /// A photo found by the similar-photo search.
    /// </summary>
    public interface ISimilarPhoto
    {
        /// <summary>
        /// Index of the group of similar photos it belongs to.
        /// </summary>
        int SimilarID { get; set; }
    }
}
