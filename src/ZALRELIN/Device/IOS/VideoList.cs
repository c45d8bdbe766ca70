/*
 * A VideoList holds the videos of one folder. It creates new Video items bound to that folder and
 * finds videos by Id with a linear search.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.IOS
{
    internal class VideoList : DataItemList<Video, IVideo>, IVideoList
    {
        private VideoFolder folder;

        public VideoList(VideoFolder folder)
        {
            this.folder = folder;
        }

        public IVideo Add(string fileName)
        {
            // Example: a folder with MediaCategory None gives new videos the Movie category, while
            // the TV Shows system folder gives them TVShow.
            MediaCategoryType category = this.folder.MediaCategory;
            if (category == MediaCategoryType.None)
            {
                category = MediaCategoryType.Movie;
            }

            return Add(fileName, category);
        }
        public IVideo Add(string fileName, MediaCategoryType category)
        {
            Video video = new Video(this.folder, fileName, category);
            base.Add(video);

            return video;
        }

        public Video Find(long id)
        {
            foreach (Video video in this)
            {
                if (video.Id == id)
                {
                    return video;
                }
            }

            return null;
        }
    }
}
