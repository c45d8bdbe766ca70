namespace ZALRELIN.Serialization
{
    /// <summary>
    /// The kind of value at the top of an NSPropertyList (NSPropertyList.ContectType). The callers
    /// write the container kinds in several spellings (Array/ARRAY, Dict/DICT/Dictionary); those
    /// are the same values.
    /// </summary>
    public enum NSDataType
    {
        /// <summary>No content (a null top value).</summary>
        None = 0,
        String,
        Integer,
        Real,
        Boolean,
        Date,
        Data,
        Array,
        Dict,
        ARRAY = Array,
        DICT = Dict,
        Dictionary = Dict
    }
}
