/*
 * Reads a device's photo library through a device service into the library's asset and album
 * lists. PhotoLibraryReader sends the first message, then keeps sending the next one until a reply
 * signals the end or the work is cancelled. OnProgress parses each data reply: it adds assets and
 * their relations, then makes a second pass for albums with links to known assets. Relations
 * attach only to assets parsed before them, and album links only to assets from this reply or
 * earlier ones. PhotoAlbumReader sends a single request and refills only the album list. Each
 * reader runs the base ThreadProc only after its own requests succeed.
 */
using System;
using System.Collections;
using ZALRELIN.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Multimedia;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Multimedia.Database;
using WUL.Zip;

namespace IOSDevice
{
    // ----- Photo library reader -----

    internal class PhotoLibraryReader : DeviceServiceExporter
    {
        private PhotoLibraryInfo library;
        /// <summary>
        /// Maps AssetId to asset across all replies. Add throws on a repeated AssetId, so each id
        /// must appear only once per run.
        /// </summary>
        private Dictionary<string, PhotoAssetInfo> assets;
        /// <summary>
        /// Set by OnProgress to stop the request loop.
        /// </summary>
        private bool finished;

        /// <summary>
        /// Marks both the asset list and the library as syncing at construction, before any request
        /// is sent.
        /// </summary>
        public PhotoLibraryReader(PhotoLibraryInfo library, SyncProgressHandler p, object sender) :
            base(library.Device.ServerServices, p, sender)
        {
            this.ServiceName = StringTable.Get(17253);
            this.library = library;
            assets = new Dictionary<string, PhotoAssetInfo>();
            library.Assets.State = SyncState.Syncing;
            library.State = SyncState.Syncing;
        }

        /// <summary>
        /// result accumulates with &amp;=. One failed request makes the whole run fail, but the
        /// loop keeps going until the end marker arrives or the work is cancelled.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            this.Value = 9;
            bool result = true;
            ServiceConnection session = this.Session;
            if (session != null)
            {
                using (MessageSet messages = session.Messages)
                {
                    // Reset before the first request, so an end marker from a previous run does
                    // not skip the loop.
                    finished = false;
                    library.Albums.ListClear();
                    library.Assets.ListClear();
                    DeviceServiceExporter.Request request = new DeviceServiceExporter.Request(session, messages.First, new SyncProgressHandler(this.OnProgress), TaskOwner.Default);
                    result &= this.WaitTask(request);
                    while (!this.IsCancelled && !finished)
                    {
                        DeviceServiceExporter.Request next = new DeviceServiceExporter.Request(session, messages.Next, new SyncProgressHandler(this.OnProgress), TaskOwner.Default);
                        result &= this.WaitTask(next);
                        this.CheckWorkerCancelled();
                    }
                }
            }
            return result && base.ThreadProc(tag);
        }

        /// <summary>
        /// Any non-data progress event ends the loop. A data reply that is not an array of more
        /// than two elements also ends it: an array of 2 elements sets finished, while one of 3
        /// elements is parsed. If element 2 is not a dictionary, the reply is skipped without
        /// ending the loop.
        /// </summary>
        private void OnProgress(object sender, SyncProgressEventArgs e)
        {
            if (e.Kind == ProgressKind.Data)
            {
                PlistNode response = e.Data as PlistNode;
                if (response == null || response.Type != PlistType.Array || ((ArrayList)response.Value).Count <= 2)
                {
                    finished = true;
                    return;
                }
                PlistDict records = ((ArrayList)response.Value)[2] as PlistDict;
                if (records == null)
                {
                    return;
                }
                foreach (KeyValuePair<string, object> entry in records)
                {
                    PhotoRecord record = PhotoRecords.Parse(entry);
                    // Assets go into the map right away, so later relations in the same pass can
                    // find them. A relation whose asset is not yet known is dropped.
                    if (record.Kind == PhotoRecords.RecordKind.Asset)
                    {
                        AssetRecord assetRecord = PhotoRecords.Parse<AssetRecord>(entry);
                        PhotoAssetInfo asset = new PhotoAssetInfo(library, assetRecord);
                        library.Assets.ListAdd(asset);
                        asset.MoveToFinal();
                        assets.Add(asset.AssetId, asset);
                        continue;
                    }
                    // Records that are neither assets nor relations pass through here and are
                    // ignored in this pass.
                    AssetRecord.RelationRecord relation = PhotoRecords.Parse(entry) as AssetRecord.RelationRecord;
                    if (relation != null)
                    {
                        PhotoAssetInfo target;
                        if (assets.TryGetValue(relation.AssetId, out target))
                        {
                            AddRelation(target, relation);
                        }
                    }
                }
                // A second pass, so that album links can reach every asset of this reply whatever
                // the entry order.
                foreach (KeyValuePair<string, object> entry in records)
                {
                    PhotoRecord record = PhotoRecords.Parse(entry);
                    if (record.Kind == PhotoRecords.RecordKind.Album)
                    {
                        PhotoAlbumInfo album = new PhotoAlbumInfo(library, PhotoRecords.Parse<AlbumRecord>(entry));
                        library.Albums.ListAdd(album);
                        album.MoveToFinal();
                        foreach (string assetId in album.AssetIds)
                        {
                            PhotoAssetInfo asset;
                            if (assets.TryGetValue(assetId, out asset))
                            {
                                PhotoAssetInfo.AlbumLink link = new PhotoAssetInfo.AlbumLink();
                                link.AlbumId = album.Id;
                                link.Asset = asset;
                                asset.AlbumLinks.ListAdd(link);
                                link.MoveToFinal();
                            }
                        }
                    }
                }
            }
            else
            {
                finished = true;
            }
        }

        /// <summary>
        /// Each relation kind goes to its own list on the asset; Keyword, Tag and Person share
        /// TextInfo. A cast throws InvalidCastException if a relation's Kind and class disagree.
        /// Other kinds are ignored.
        /// </summary>
        private void AddRelation(PhotoAssetInfo asset, AssetRecord.RelationRecord relation)
        {
            switch (relation.Kind)
            {
                case PhotoRecords.RecordKind.Keyword:
                    PhotoAssetInfo.TextInfo keyword = new PhotoAssetInfo.TextInfo((AssetRecord.TextRecord)relation);
                    asset.Keywords.ListAdd(keyword);
                    keyword.MoveToFinal();
                    break;
                case PhotoRecords.RecordKind.Tag:
                    PhotoAssetInfo.TextInfo tagInfo = new PhotoAssetInfo.TextInfo((AssetRecord.TextRecord)relation);
                    asset.Tags.ListAdd(tagInfo);
                    tagInfo.MoveToFinal();
                    break;
                case PhotoRecords.RecordKind.Location:
                    PhotoAssetInfo.LocationInfo location = new PhotoAssetInfo.LocationInfo((AssetRecord.LocationRecord)relation);
                    asset.Locations.ListAdd(location);
                    location.MoveToFinal();
                    break;
                case PhotoRecords.RecordKind.Caption:
                    PhotoAssetInfo.CaptionInfo caption = new PhotoAssetInfo.CaptionInfo((AssetRecord.CaptionRecord)relation);
                    asset.Captions.ListAdd(caption);
                    caption.MoveToFinal();
                    break;
                case PhotoRecords.RecordKind.Face:
                    PhotoAssetInfo.FaceInfo face = new PhotoAssetInfo.FaceInfo((AssetRecord.FaceRecord)relation);
                    asset.Faces.ListAdd(face);
                    face.MoveToFinal();
                    break;
                case PhotoRecords.RecordKind.Person:
                    PhotoAssetInfo.TextInfo person = new PhotoAssetInfo.TextInfo((AssetRecord.TextRecord)relation);
                    asset.People.ListAdd(person);
                    person.MoveToFinal();
                    break;
            }
        }
    }

    // ----- Photo album reader -----

    internal class PhotoAlbumReader : DeviceServiceExporter
    {
        private PhotoLibraryInfo library;

        public PhotoAlbumReader(PhotoLibraryInfo library, SyncProgressHandler p, object sender) :
            base(library.Device.ServerServices, p, sender)
        {
            this.library = library;
        }

        /// <summary>
        /// Sends a single request. The messages are disposed in finally, and base.ThreadProc runs
        /// only if the request succeeded. With no session, nothing is requested.
        /// </summary>
        protected override bool ThreadProc(object tag)
        {
            bool result = false;
            ServiceConnection session = this.Session;
            if (session != null)
            {
                MessageSet messages = session.Messages;
                try
                {
                    // Albums are cleared once per run, before the request.
                    library.Albums.ListClear();
                    DeviceServiceExporter.Request request = new DeviceServiceExporter.Request(session, messages.First, new SyncProgressHandler(this.OnProgress), TaskOwner.Default);
                    result = this.WaitTask(request);
                }
                finally
                {
                    if (messages != null)
                    {
                        messages.Dispose();
                    }
                }
            }
            return result && base.ThreadProc(tag);
        }

        /// <summary>
        /// No loop depends on this handler, so non-data events and short replies are simply
        /// ignored.
        /// </summary>
        private void OnProgress(object sender, SyncProgressEventArgs e)
        {
            PlistNode response = e.Data as PlistNode;
            if (e.Kind == ProgressKind.Data)
            {
                if (response != null && ((ArrayList)response.Value).Count > 2)
                {
                    // Assumes response.Value is an ArrayList, where element 2 holds the records. A
                    // reply of fewer than three elements, or whose element 2 is not a dictionary,
                    // is skipped. Non-album records are skipped.
                    PlistDict records = ((ArrayList)response.Value)[2] as PlistDict;
                    if (records == null)
                    {
                        return;
                    }
                    foreach (KeyValuePair<string, object> entry in records)
                    {
                        PhotoRecord record = PhotoRecords.Parse(entry);
                        if (record != null)
                        {
                            if (record.Kind != PhotoRecords.RecordKind.Album)
                            {
                                continue;
                            }
                            // All albums of one reply are appended in entry order to the list that
                            // ThreadProc cleared.
                            PhotoAlbumInfo album = new PhotoAlbumInfo(library, record as AlbumRecord);
                            library.Albums.ListAdd(album);
                            album.MoveToFinal();
                        }
                    }
                }
            }
        }
    }
}
