/*
 * Keeps twelve FMV counters and fills some of them from one response that deserializes as
 * AirCommand<AssetMetrics>. JU wraps OnMetricsResponse in a YMN. When that response arrives,
 * ParseMetrics updates music, movie, application, book, photo and the all-media total, and the
 * handler records success or failure and bumps the sync version. The six otherMetrics counters are
 * only constructed here, so they keep whatever values are set on them directly.
 */
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace A
{
    internal class KMV : NTP, HIN
    {
        private OJV connection;
        /// <summary>
        /// ParseMetrics never fills these six; they start at zero.
        /// </summary>
        private FMV otherMetricsA;
        private FMV otherMetricsB;
        private FMV otherMetricsC;
        private FMV applicationMetrics;
        private FMV photoMetrics;
        private FMV musicMetrics;
        private FMV movieMetrics;
        private FMV otherMetricsD;
        private FMV otherMetricsE;
        private FMV mediaMetrics;
        private FMV otherMetricsF;
        private FMV bookMetrics;
        private EIN syncState;
        /// <summary>
        /// Incremented once for each response handled, whether parsing succeeded or not.
        /// </summary>
        private int syncVersion;

        /// <summary>
        /// Every counter is created up front, so the ITP getters never return null, even before any
        /// response has arrived.
        /// </summary>
        public KMV(OJV connection) {
            this.connection = connection;
            otherMetricsA = new FMV();
            otherMetricsB = new FMV();
            otherMetricsC = new FMV();
            photoMetrics = new FMV();
            movieMetrics = new FMV();
            musicMetrics = new FMV();
            applicationMetrics = new FMV();
            otherMetricsE = new FMV();
            otherMetricsD = new FMV();
            mediaMetrics = new FMV();
            otherMetricsF = new FMV();
            bookMetrics = new FMV();
        }

        /// <summary>
        /// The task from JU is started with PL; its boolean result is not used, and the task is
        /// returned either way.
        /// </summary>
        public XJN I(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            YMN task = JU(completed, state);
            bool started = task.PL();
            return task;
        }

        /// <summary>
        /// OnMetricsResponse is wrapped as the OMN delegate and passed with a null second argument
        /// plus the caller's completion handler and state.
        /// </summary>
        public YMN JU(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
            return new YMN(new OMN(OnMetricsResponse), (object)null, completed, state);
        }

        /// <summary>
        /// A successful parse sets sync state 2 and a failed one sets 4. The version rises in both
        /// cases, so anything comparing SyncVersion sees a change even after a failure.
        /// </summary>
        private void OnMetricsResponse(string command, FRX response) {
            if (ParseMetrics(response)) {
                syncState = (EIN)2;
            }
            else {
                syncState = (EIN)4;
            }

            syncVersion++;
        }

        /// <summary>
        /// Returns false only for a null response. A response that does not deserialize as
        /// AirCommand&lt;AssetMetrics&gt; still returns true and leaves every counter as it was.
        /// </summary>
        private bool ParseMetrics(FRX response) {
            if (response == null) {
                return false;
            }

            WMX reader = new WMX();
            AirCommand<AssetMetrics> airCommand = reader.I(response, typeof(AirCommand<AssetMetrics>)) as AirCommand<AssetMetrics>;

            if (airCommand != null) {
                AssetMetrics assetMetrics = airCommand.Params;

                if (assetMetrics != null) {
                    // Media and Photo are dereferenced without a null check, so both must be
                    // present. A null leaf such as Media.Music keeps that counter's previous
                    // values.
                    musicMetrics.QL(assetMetrics.Media.Music);
                    movieMetrics.QL(assetMetrics.Media.Movie);
                    applicationMetrics.QL(assetMetrics.Application);
                    bookMetrics.QL(assetMetrics.Book);

                    // Photos are the camera roll plus the photo library. For example, 120 and 30
                    // items give a count of 150.
                    photoMetrics.QL(assetMetrics.Photo.CameraRoll, assetMetrics.Photo.Photo);

                    // The total is rebuilt from zero on every parse, and null categories add
                    // nothing. If only Music (10 items) and Movie (2 items) are present, the count
                    // is 12.
                    MediaMetrics media = assetMetrics.Media;
                    // All-media total is the sum of these parts.
                    mediaMetrics.QL(new Metrics[] {
                            media.Audiobook,
                            media.iTunesU,
                            media.Movie,
                            media.Music,
                            media.MusicVideo,
                            media.Podcast,
                            media.TVEpisode,
                            media.HomeVideo
                        });
                }

                // OnMetricsResponse writes syncState again after this method returns, so the value
                // set here does not last past the response.
                syncState = (EIN)2;
            }

            return true;
        }

        /// <summary>
        /// The getters map to fixed counters: CJ is application, UJ photo, HI music, DA movie, KS
        /// the all-media total and WA book. EJ, KJ, FJ, LA, KQ and DX expose the counters that are
        /// not filled.
        /// </summary>
        public ITP EJ {
            get {
                return otherMetricsA;
            }
        }

        public ITP KJ {
            get {
                return otherMetricsB;
            }
        }

        public ITP FJ {
            get {
                return otherMetricsC;
            }
        }

        public ITP CJ {
            get {
                return applicationMetrics;
            }
        }

        public ITP UJ {
            get {
                return photoMetrics;
            }
        }

        public ITP HI {
            get {
                return musicMetrics;
            }
        }

        public ITP DA {
            get {
                return movieMetrics;
            }
        }

        public ITP LA {
            get {
                return otherMetricsD;
            }
        }

        public ITP KQ {
            get {
                return otherMetricsE;
            }
        }

        public ITP KS {
            get {
                return mediaMetrics;
            }
        }

        public ITP DX {
            get {
                return otherMetricsF;
            }
        }

        public ITP WA {
            get {
                return bookMetrics;
            }
        }

        public EIN SyncState {
            get {
                return syncState;
            }
        }

        public int SyncVersion {
            get {
                return syncVersion;
            }
        }

        /// <summary>
        /// Constant 1, unlike the list types, which can report 3.
        /// </summary>
        public KIN DL {
            get {
                return (KIN)1;
            }
        }
    }
}
