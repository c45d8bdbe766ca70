/*
 * Enumerates kind codes, with Other as -1; Common, Podcast and iTunesU share values with the
 * SmartPhone DistinguishedKind.
 */
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.iPod
{
    public enum DistinguishedKind
    {
        Common = 0,
        Podcast = 11,
        iTunesU = 34,
        Movie = 2,
        TVShow = 3,
        Book = 4,
        Music = 5,
        租赁项目 = 7,
        Other = -1,
    };
}
