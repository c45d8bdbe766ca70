namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Lets a record prepare its fields before PListSerializer writes it (the counterpart of
    /// System.Runtime.Serialization.IDeserializationCallback, which is called after reading).
    /// </summary>
    public interface ISerializationCallback
    {
        void OnSerialization(object sender);
    }
}
