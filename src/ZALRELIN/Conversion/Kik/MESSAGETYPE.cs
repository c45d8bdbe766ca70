namespace ZALRELIN.Conversion.Kik
{
    /// <summary>
    /// Kind of the content of a Kik message found by recovery. A message with no media content
    /// (plain text) has the default value 0, which is none of these.
    /// </summary>
    public enum MESSAGETYPE
    {
        Photo = 1,
        Video = 2,
        Audio = 3,
    }
}
