using System;

namespace Syromex.Multimedia.MetaTags
{
    /// <summary>
    /// The properties of a media file's streams as its container tells them.
    /// </summary>
    public class MetaProperties
    {
        private readonly MediaTypes mediaTypes;
        private readonly TimeSpan duration;
        private readonly int audioBitrate;
        private readonly int audioSampleRate;

        public MetaProperties(MediaTypes mediaTypes, TimeSpan duration, int audioBitrate, int audioSampleRate)
        {
            this.mediaTypes = mediaTypes;
            this.duration = duration;
            this.audioBitrate = audioBitrate;
            this.audioSampleRate = audioSampleRate;
        }

        public MediaTypes MediaTypes
        {
            get { return mediaTypes; }
        }

        public TimeSpan Duration
        {
            get { return duration; }
        }

        /// <summary>Kilobits per second of the audio stream; 0 when unknown.</summary>
        public int AudioBitrate
        {
            get { return audioBitrate; }
        }

        /// <summary>Samples per second of the audio stream; 0 when unknown.</summary>
        public int AudioSampleRate
        {
            get { return audioSampleRate; }
        }
    }
}
