namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.IO;

    static partial class RPV
    {
        /// <summary>
        /// Eight category flags ORed together, so a single call to POV.Z returns the records of
        /// every one of these categories; both the builder and the updater pass this mask.
        /// </summary>
        private const ZALRELIN.Device.MediaCategoryType AllMediaCategories =
            ZALRELIN.Device.MediaCategoryType.CAT_MEDIA_CLASSIFY | ZALRELIN.Device.MediaCategoryType.CAT_MUSIC
            | ZALRELIN.Device.MediaCategoryType.CAT_AUDIOBOOK | ZALRELIN.Device.MediaCategoryType.CAT_PODCAST
            | ZALRELIN.Device.MediaCategoryType.CAT_VIDEO_PODCAST | ZALRELIN.Device.MediaCategoryType.CAT_MOVIE_CLIP
            | ZALRELIN.Device.MediaCategoryType.CAT_VIDEO | ZALRELIN.Device.MediaCategoryType.CAT_IPOD;

        /// <summary>
        /// Null until the first acg call fills it; after that the same dictionary is reused. It
        /// maps a lowercased extension to a group number from 0 to 6.
        /// </summary>
        private static Dictionary<string, Int32> extensionKinds;

        /// <summary>
        /// Returns HHV.I rather than null when creation fails, so callers cannot detect failure by
        /// a null check alone.
        /// </summary>
        public static PPV I()
        {
            // HHV.I is the result whenever the try block does not finish.
            PPV pOperator = HHV.I;
            try
            {
                IntPtr pPointer = IntPtr.Zero;
                // The bool is not examined. If the pointer stays IntPtr.Zero,
                // Marshal.GetObjectForIUnknown throws ArgumentNullException, and the catch below
                // turns that into the HHV.I fallback.
                bool bResult = CreateOperatorPointer(out pPointer);
                pOperator = SGV.I(Marshal.GetObjectForIUnknown(pPointer));
                // The runtime callable wrapper holds its own reference to the native object, so
                // the reference carried by the raw pointer is dropped here; without this the
                // native object would keep one extra count.
                Marshal.Release(pPointer);
            }
            catch (System.Exception E)
            {
                JKN.I(BTV.I(DAV.I(21524), E.Message), MKN.Error);
                pOperator = HHV.I;
            }
            return pOperator;
        }

        /// <summary>
        /// FinalReleaseComObject sets the wrapper's reference count to zero, so the PPV must not be
        /// used after this call. Null is ignored; a non-COM object makes Marshal throw
        /// ArgumentException.
        /// </summary>
        public static void I(PPV delegatePtr)
        {
            if (delegatePtr != null)
                Marshal.FinalReleaseComObject(delegatePtr);
        }

        public static bool I(int nDeviceClass, string sProtocols, string sExInfo, string sDeviceName, out PPV pOperator)
        {
            // pOperator stays null when the device type is rejected, so callers get both false and
            // no operator to release.
            pOperator = null;
            bool bResult = true;
            // NPV.I is the value GetDeviceType uses for an empty protocol string or an unmatched
            // protocol, and here it ends setup immediately.
            NPV ntType = GetDeviceType(nDeviceClass, sProtocols);
            if (ntType == NPV.I)
                return false;

            pOperator = RPV.I();
            if (pOperator == null)
                return false;

            // Only the three protocol-derived types NPV.LL, NPV.DL and NPV.Z select mode SPV.I;
            // every class-derived type keeps SPV.Z.
            SPV stMode = SPV.Z;
            if (ntType == NPV.LL || ntType == NPV.DL || ntType == NPV.Z)
            {
                stMode = SPV.I;
            }

            // Only this XW result decides the return value; the later attempt to store sExInfo
            // does not change it.
            bResult = pOperator.XW(stMode, ntType) == 0;
            if (bResult)
            {
                long lBaseId = 0L;
                // sExInfo is stored on the base id through GL, and only when the base id can be
                // read.
                if (RPV.I(pOperator, out lBaseId))
                {
                    RPV.I(pOperator, lBaseId, sExInfo);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Passes the Type behind BGV.I's runtime handle to OPV.abx. A zero pointer and an
        /// exception both count as failure, and ppv is IntPtr.Zero after any exception.
        /// </summary>
        private static bool CreateOperatorPointer(out IntPtr ppv)
        {
            bool bResult = true;
            ppv = IntPtr.Zero;
            try
            {
                ppv = OPV.abx(Type.GetTypeFromHandle(BGV.I()));
                if (ppv == IntPtr.Zero)
                {
                    JKN.I(DAV.I(21573), MKN.Error);
                    bResult = false;
                }
            }
            catch (System.Exception E)
            {
                JKN.I(BTV.I(DAV.I(21654), E.Message), MKN.Error);
                bResult = false;
            }
            return bResult;
        }

        #region

        private static NPV GetDeviceType(int nDeviceClass, string sProtocols)
        {
            // An empty or null protocol string rejects the device before the class number is
            // looked at.
            if (string.IsNullOrEmpty(sProtocols))
                return NPV.I;

            // This starting value is overwritten on every path below.
            NPV ntType = NPV.OL;

            // Class numbers 4 and above choose the type from the number alone: 4, 10 or any other
            // unlisted value falls to default and gives NPV.SL, while 7 gives NPV.OL.
            if (nDeviceClass >= 4)
            {
                switch (nDeviceClass)
                {
                    case 5:
                        ntType = NPV.BL;
                        break;
                    case 6:
                        ntType = NPV.VL;
                        break;
                    case 7:
                        ntType = NPV.OL;
                        break;
                    case 8:
                        ntType = NPV.PL;
                        break;
                    case 9:
                        ntType = NPV.SL;
                        break;
                    default:
                        ntType = NPV.SL;
                        break;
                }
            }
            else
            {
                // Below class 4 the protocol string is lowercased and tested for three substrings
                // in a fixed order; the first match wins, so a string containing both the first
                // and second substring yields NPV.LL.
                string sProt = sProtocols.ToLower();
                if (sProt.Contains(DAV.I(21701)))
                {
                    ntType = NPV.LL;
                }
                else if (sProt.Contains(DAV.I(21712)))
                {
                    ntType = NPV.DL;
                }
                else if (sProt.Contains(DAV.I(21723)))
                {
                    ntType = NPV.Z;
                }
                else
                {
                    // An unmatched protocol is reported through JKN.I and gives the same rejecting
                    // value as an empty string.
                    ntType = NPV.I;
                    JKN.I(VAV.I(DAV.I(21734), sProt, DAV.I(21767)), MKN.Error);
                }
            }
            return ntType;
        }

        #endregion

        /// <summary>
        /// Zeroes nCount bytes starting at nStart. A zero or negative nCount does nothing, and
        /// nStart + nCount must not pass the array length or the loop throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void ClearBytes(ref byte[] btGarbage,int nStart,int nCount )
        {
            for (int i = nStart; i < nStart + nCount; i++)
            {
                btGarbage[i] = 0;
            }
        }

        #region

        /// <summary>
        /// Picks a file type from substrings of the lowercased sGUID and then reads data in two
        /// steps: LL reports a size into Sum, and WL fills a buffer of that size. A null sGUID
        /// throws NullReferenceException at ToLower.
        /// </summary>
        public static bool I(PPV pOperator, string sGUID, string sFilePath, Stream newFile)
        {
            int Sum = 0;
            LPV etFileType = LPV.DL;
            sGUID = sGUID.ToLower();
            // Order matters: the first test is checked before the four-way group, then the two-way
            // group; anything unmatched keeps LPV.DL.
            if (sGUID.Contains(DAV.I(21826)))
            {
                etFileType = LPV.Z;
            }
            else if (sGUID.Contains(DAV.I(21841)) || sGUID.Contains(DAV.I(21856)) || sGUID.Contains(DAV.I(21867)) || sGUID.Contains(DAV.I(21701)))
            {
                etFileType = LPV.I;
            }
            else if (sGUID.Contains(DAV.I(21878)) || sGUID.Contains(DAV.I(21893)))
            {
                etFileType = LPV.LL;
            }

            // The size must be known before the buffer is created, so a failing LL stops the
            // method before any allocation.
            bool bSucceed = (pOperator.LL(sFilePath, etFileType, out Sum) == 0);
            if (!bSucceed)
                return false;

            byte[] btMagic = JAV.I(Sum);
            bSucceed = pOperator.WL((int)(etFileType), btMagic, Sum) == 0;
            if (!bSucceed)
                return false;

            // Only when BAV.I gives a nonzero value for the filled buffer are Sum bytes written;
            // otherwise nothing is written and false is returned.
            if (BAV.I(btMagic) != 0)
            {
                newFile.Write(btMagic, 0, Sum);
                return true;
            }
            return false;
        }

        public static bool Z(PPV pOperator, Stream newFile)
        {
            int nSum;
            bool rValue = pOperator.I(out nSum) == 0;
            if (!rValue)
                return rValue;        

            byte[] btAssetInfo = JAV.I(nSum);
            rValue = pOperator.Z(btAssetInfo, nSum) == 0;
            if (!rValue)
                return rValue;

            newFile.Write(btAssetInfo, 0, (int)(BAV.I(btAssetInfo)));
            return true;
        }

        /// <summary>
        /// Every out value lands in the same dummy variable, so only the return code matters;
        /// UpdatePlaylistInfo uses true to mean the id already exists on the device.
        /// </summary>
        public static bool I(PPV pOperator, long nInsID)
        {
            int nCount;
            long lSyncId;
            string sPath = string.Empty;
            return pOperator.ZL(nInsID, out nCount, out nCount, out nCount, out nCount, out lSyncId, out nCount, out nCount, out nCount, out nCount, ref sPath, out nCount, out nCount) == 0;
        }

        /// <summary>
        /// Writes a playlist record from a VMV.BMV. The fifth argument is 1 only for SOV.VL, vv is
        /// also passed as an int, and the date goes through GYN.PL, the same layout the KL calls in
        /// UpdatePlaylistInfo and the special-playlist method use.
        /// </summary>
        public static bool I(PPV operatorParam, VMV.BMV data)
        {
            return operatorParam.KL( data.I, data.DL ? 1 : 0, data.vm ? 1 : 0,
                0, data.vv == SOV.VL ? 1 : 0,
                0, 0L, 0, (int)data.vv, 0,
                (int)GYN.PL(data.vr), data.vl) == 0;
        }

        /// <summary>
        /// Called by the builder on the master base id before the master playlist is written.
        /// </summary>
        public static bool Z(PPV pOperator, long nPlaylistId)
        {
            return pOperator.FL(nPlaylistId) == 0;
        }

        /// <summary>
        /// Callers such as SyncPlaylistItems and AddItemsToPlaylist pass the playlist id first and
        /// the item id second, and UL receives them in that order, matching the order WL uses.
        /// </summary>
        public static bool I(PPV pOperator, long lItemID, long lParentID)
        {
            return pOperator.UL(lItemID, lParentID) == 0;
        }

        /// <summary>
        /// Takes the playlist id first; ClearPlaylist calls it once per item id from the snapshot
        /// returned by acc.
        /// </summary>
        public static bool Z(PPV pOperator, long plid, long lItemID)
        {
            return pOperator.DW(plid, lItemID) == 0;
        }

        /// <summary>
        /// Writes the record's DW value under the fixed code 1 with category XPV.I, without looking
        /// at the record's category.
        /// </summary>
        public static bool I(PPV pOperator, NVV information)
        {
            return pOperator.NL(information.NL, XPV.I, 1, information.DW) == 0;
        }

        public static bool I(PPV pOperator, long nID, int nTypeMask, JPV ntProtype, string sUser)
        {
            if (string.IsNullOrEmpty(sUser))
            {
                sUser = string.Empty;
            }

            // The class number is first mapped to a category by I(Int32), then bit-tested against
            // CAT_VIDEO. Example: 2500 maps to CAT_VIDEO, so XPV.PL is used, while a value that
            // maps to CAT_NULL gives XPV.I.
            XPV ctCategory = ((I(nTypeMask) & ZALRELIN.Device.MediaCategoryType.CAT_VIDEO) != ZALRELIN.Device.MediaCategoryType.CAT_VIDEO)
                 ? XPV.I : XPV.PL;
            return pOperator.NL(nID, ctCategory, (int)ntProtype, sUser) == 0;
        }

        public static bool I(PPV pOperator, long nID, int nTypeMask, MPV nType, long lPosition)
        {
            // Same category choice as the string overload above, but the value written is a
            // position through IW.
            XPV ctCategory = ((I(nTypeMask) & ZALRELIN.Device.MediaCategoryType.CAT_VIDEO) != ZALRELIN.Device.MediaCategoryType.CAT_VIDEO)
                     ? XPV.I : XPV.PL;
            return pOperator.IW(nID, ctCategory, (int)nType, lPosition) == 0;
        }

        public static bool I(PPV pOperator, long nID, int nTypeMask, string sVal)
        {
            // Same category choice; the field code is fixed at 1 instead of coming from a JPV
            // value. CollectDeviceItemIds uses this to correct a device title.
            XPV ctCategory = ((I(nTypeMask) & ZALRELIN.Device.MediaCategoryType.CAT_VIDEO) != ZALRELIN.Device.MediaCategoryType.CAT_VIDEO)
                     ? XPV.I : XPV.PL;
            return pOperator.NL(nID, ctCategory, 1, sVal) == 0;
        }

        public static bool I(PPV pOperator, long lItemID, string sExInfo)
        {
            // Stores sExInfo against lItemID through GL; the setup overload calls it with the base
            // id, and UpdatePlaylistInfo uses it to rename a playlist.
            return pOperator.GL(lItemID, sExInfo) == 0;
        }

        public static bool DL(PPV pOperator, long lItemID)
        {
            // Always uses XPV.I, unlike the next overload, which can choose XPV.PL.
            XPV ctCategory = XPV.I;
            return pOperator.JL(lItemID, ctCategory) == 0;
        }

        public static bool I(PPV pOperator, long lItemID, ZALRELIN.Device.MediaCategoryType ctCategory)
        {
            // An equality test, not a bit test: only a category exactly equal to CAT_VIDEO selects
            // XPV.PL, so a combined flag value that includes CAT_VIDEO still gives XPV.I.
            XPV mtCategory = (ctCategory != ZALRELIN.Device.MediaCategoryType.CAT_VIDEO) ? XPV.I : XPV.PL;
            return pOperator.JL(lItemID, mtCategory) == 0;
        }

        public static bool LL(PPV pOperator, long lItemID)
        {
            long lParentId;
            // AL's return code is not examined; the DW result alone decides the return value.
            int nReserved = pOperator.AL(out lParentId);
            return pOperator.DW(lParentId, lItemID) == 0;
        }

        public static bool WL(PPV pOperator, long lAddID)
        {
            long lParentId;
            // Same pattern as LL: the parent comes from AL unchecked, and UL attaches lAddID under
            // it. The updater calls this for each newly written item.
            int nReserved = pOperator.AL(out lParentId);
            return pOperator.UL(lParentId, lAddID) == 0;
        }

        /// <summary>
        /// Reads two hex digits per byte; integer division drops a trailing odd digit. Example:
        /// "0A1F" requests JAV.I(2) and, over two rounds, gives bytes 0x0A and 0x1F. A non-hex pair
        /// makes Convert.ToByte throw FormatException, which aca's catch handles.
        /// </summary>
        private static byte[] HexToBytes(string byStringData)
        {
            byte[] byBinaryData = JAV.I((byStringData.Length) / 2);
            int nStringDataStep = 0;
            for (int nEachByte = 0; nEachByte < (BAV.I(byBinaryData)); ++nEachByte)
            {
                byBinaryData[nEachByte] = Convert.ToByte(byStringData.Substring(nStringDataStep, 2), 16);
                nStringDataStep += 2;
            }
            return byBinaryData;
        }

        /// <summary>
        /// Only an exact CAT_AUDIOBOOK or CAT_PODCAST value is special, giving 11 or 34; these
        /// numbers are later compared with the category read back from device playlists. Any other
        /// value returns false with 0.
        /// </summary>
        private static bool TryGetSpecialPlaylistType(ZALRELIN.Device.MediaCategoryType mediaType, out Int32 nCategory)
        {
            nCategory = 0;
            bool bResult = false;
            if (ZALRELIN.Device.MediaCategoryType.CAT_AUDIOBOOK == mediaType)
            {
                nCategory = 11;
                bResult = true;
            }
            else if (ZALRELIN.Device.MediaCategoryType.CAT_PODCAST == mediaType)
            {
                nCategory = 34;
                bResult = true;
            }
            return bResult;
        }

        /** 
         * 向设备中添加媒体资源
         * @params pOperator 设备操作接口指针
         * @params mediaItem 媒体数据信息
         * @mediaType 是mediaItem存储的位置
         * @discHeadIndex，ucItemHeadIndex mediaItem存储的目录位置
        */
        public static bool I(PPV pOperator, NVV mediaItem, ZALRELIN.Device.MediaCategoryType mediaType, Int32 discHeadIndex, Int32 ucItemHeadIndex, Int32 nSampleRate)
        {
            // A positive ucItemHeadIndex sets the flag passed as the thirteenth XL argument; zero
            // or a negative value leaves it 0.
            Int32 type = 0;
            if (ucItemHeadIndex > 0)
            {
                type = 1;
            }
            bool bCategory = false;
            // Sample-rate values 16, 17 and 18 inclusive select the branch that converts dates
            // with GYN.PL; all other values use GYN.BL. The two XL calls otherwise take the same
            // arguments.
            if (nSampleRate >= 16 && nSampleRate <= 18)
            {
                bCategory = true;
            }

            string sExtension = Path.GetExtension(mediaItem.TL).ToLower();
            // The extension without its dot is uppercased and reversed before being prefixed and
            // passed to KAR.I. Example: ".mp3" becomes "MP3", then "3PM". A path without an
            // extension gives an empty string here.
            char[] chs = sExtension.Trim('.').ToUpper().ToCharArray();
            Array.Reverse(chs);
            Int32 ytype = (int)(KAR.I(DAV.I(110) + new string(chs)));

            // 256 is passed when the lowercased extension contains the DAV.I(21904) text,
            // otherwise 0.
            Int32 npureaudio = sExtension.ToLower().Contains(DAV.I(21904)) ? 256 : 0;
            XPV ntCategory = XPV.I;

            if (bCategory == false)
            {
                int nResult = pOperator.XL(
                    mediaItem.NL, ntCategory, ytype, npureaudio, (int)GYN.BL(System.DateTime.Now), (Int32)mediaItem.GU,
                    (Int32)mediaItem.FN, mediaItem.XK, mediaItem.BI, mediaItem.SK, mediaItem.VK,
                    (Int32)GYN.BL(mediaItem.QW), type, 0, ((mediaItem.LW & ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM) == ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM) ? 1 : 0, (int)GetMediaKind(mediaItem.LW, mediaType), (Int32)GYN.BL(mediaItem.UE),
                    discHeadIndex, ucItemHeadIndex);
            }
            else
            {
                pOperator.XL(
                        mediaItem.NL, ntCategory, ytype, npureaudio, (int)GYN.PL(System.DateTime.Now), (Int32)mediaItem.GU,
                        (Int32)mediaItem.FN, mediaItem.XK, mediaItem.BI, mediaItem.SK, mediaItem.VK,
                        (Int32)GYN.PL(mediaItem.QW), type, 0, ((mediaItem.LW & ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM) == ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM) ? 1 : 0, (int)GetMediaKind(mediaItem.LW, mediaType), (Int32)GYN.PL(mediaItem.UE),
                        discHeadIndex, ucItemHeadIndex);
            }

            // Field code 1 is written from DW unconditionally; the optional fields below are
            // skipped when null or empty, so an empty artist never overwrites anything.
            pOperator.IL(mediaItem.NL, ntCategory, 1, mediaItem.DW);
            if(!string.IsNullOrEmpty(mediaItem.LI))
            {
                pOperator.IL(mediaItem.NL, ntCategory, 4, mediaItem.LI);
            }
            if (!string.IsNullOrEmpty(mediaItem.RK))
            {
                int nResult = pOperator.IL(mediaItem.NL, ntCategory, 22, mediaItem.RK);
            }
            if (!string.IsNullOrEmpty(mediaItem.MK))
            {
                int nResult = pOperator.IL(mediaItem.NL, ntCategory, 12, mediaItem.MK);
            }
            if (!string.IsNullOrEmpty(mediaItem.WI))
            {
                int nResult = pOperator.IL(mediaItem.NL, ntCategory, 3, mediaItem.WI);
            }
            if (!string.IsNullOrEmpty(mediaItem.QI))
            {
                pOperator.IL(mediaItem.NL, ntCategory, 5, mediaItem.QI);
            }
            if (!string.IsNullOrEmpty(mediaItem.BT))
            {
                int nResult = pOperator.IL(mediaItem.NL, ntCategory, 18, mediaItem.BT);
            }
            
            // acg returns an empty string for an unknown extension, which is then written as the
            // value for code 6.
            int nReul = pOperator.IL(mediaItem.NL, ntCategory, 6, acg(sExtension));
            // Path separators become colons before storage. Example: "Music/a.mp3" is stored as
            // "Music:a.mp3".
            pOperator.IL(mediaItem.NL, ntCategory, 2, mediaItem.TL.Replace('/', ':'));
            
            // The result is true whatever the XL and IL calls return, so callers that throw on
            // false never see a device-side failure from this method.
            return true;
        }

        public static bool I(PPV pOperator, NVV.MediaRecord mediaItem, ZALRELIN.Device.MediaCategoryType diskType)
        {
            // Same extension code and audio flag as the NVV overload, but the category comes from
            // a bit test on the record's own Category, so video records use XPV.PL.
            string sExtension = Path.GetExtension(mediaItem.Path).ToLower();
            char[] chs = sExtension.Trim('.').ToUpper().ToCharArray();
            Array.Reverse(chs);
            Int32 ytype = (int)(KAR.I(DAV.I(110) + new string(chs)));

            Int32 npureaudio = sExtension.ToLower().Contains(DAV.I(21904)) ? 256 : 0;
            XPV ntCategory = ((mediaItem.Category & ZALRELIN.Device.MediaCategoryType.CAT_VIDEO) != ZALRELIN.Device.MediaCategoryType.CAT_VIDEO)
                ? XPV.I : XPV.PL;

            // Dates always go through GYN.PL, and both head indices and the head flag are 0.
            // Duration is multiplied by 1000, and bitrates above 1000 are divided by 1000.
            // Example: 320000 becomes 320, while 256 passes unchanged.
            pOperator.XL(
                mediaItem.SyncId, ntCategory, ytype, npureaudio, (int)GYN.PL(System.DateTime.Now), (Int32)mediaItem.FileSize,
                (Int32)(mediaItem.Duration * 1000), mediaItem.TrackNumber, mediaItem.Year,
                mediaItem.Bitrate <= 1000 ? mediaItem.Bitrate : mediaItem.Bitrate/1000, mediaItem.SampleRate,
                (Int32)GYN.PL(mediaItem.AddedTime), 0, 0, ((mediaItem.MediaType & ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM) == ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM) ? 1 : 0,
                (int)GetMediaKind(mediaItem.MediaType, diskType), (Int32)GYN.PL(mediaItem.ReleasedDate), 0, 0);

            // Title is written unconditionally; unlike the NVV overload, this one writes no code
            // 18 field.
            pOperator.IL(mediaItem.SyncId, ntCategory, 1, mediaItem.Title);
            if (!string.IsNullOrEmpty(mediaItem.Artist))
            {
                int nResult = pOperator.IL(mediaItem.SyncId, ntCategory, 4, mediaItem.Artist);
            }
            if (!string.IsNullOrEmpty(mediaItem.AlbumArtist))
            {
                int nResult = pOperator.IL(mediaItem.SyncId, ntCategory, 22, mediaItem.AlbumArtist);
            }
            if (!string.IsNullOrEmpty(mediaItem.Composer))
            {
                pOperator.IL(mediaItem.SyncId, ntCategory, 12, mediaItem.Composer);
            }
            if (!string.IsNullOrEmpty(mediaItem.Album))
            {
                pOperator.IL(mediaItem.SyncId, ntCategory, 3, mediaItem.Album);
            }
            if (!string.IsNullOrEmpty(mediaItem.Genre))
            {
                int nResult = pOperator.IL(mediaItem.SyncId, ntCategory, 5, mediaItem.Genre);
            }

            int nReul = pOperator.IL(mediaItem.SyncId, ntCategory, 6, acg(sExtension));
            int nPath = pOperator.IL(mediaItem.SyncId, ntCategory, 2, mediaItem.Path.Replace('/', ':'));

            // Returns true regardless of the device return codes, as the NVV overload does.
            return true;
        }

        public static Int32 I(long nRefTID, PPV pOperator)
        {
            Int32 nCount = 0;
            // YL's return code is ignored; the count is whatever YL placed in nCount.
            int nReserved = pOperator.YL(nRefTID, out nCount);
            return nCount;
        }

        public static int I(PPV pOperator, int nDBHandle, byte[] byName)
        {
            Int32 nLength = -1;
            long nItemID = 0;
            // The base id is read first and its result is not checked before PW uses nItemID.
            bool bResult = RPV.I(pOperator, out nItemID);
            nLength = pOperator.PW(nItemID, nDBHandle, byName);
            return nLength;
        }

        /// <summary>
        /// Always returns 0; the fetched id is passed back only through nIID, and EL's code is
        /// discarded.
        /// </summary>
        public static int I(long nRefTID, int nIndex, PPV pOperator, out long nIID)
        {
            pOperator.EL(nRefTID, nIndex, out nIID);
            return 0;
        }

        public static bool QL(PPV pOperator, long nItemID)
        {
            bool flag = false;
            long nParentID = 0;
            int nTemp = 0;
            Int32 nPlaylistID = 0;
            string sInformation = string.Empty;
            // Only the first out value is inspected; the method returns true when it is nonzero,
            // and ZL's own return code is not checked.
            int nReserved = pOperator.ZL(nItemID, out nPlaylistID, out nTemp, out nTemp, out nTemp, out nParentID, out nTemp, out nTemp, out nTemp, out nTemp, ref sInformation, out nTemp, out nTemp);
            if (nPlaylistID != 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Reads the base id; many methods here start with this call and treat false as having no
        /// base.
        /// </summary>
        public static bool I(PPV pOperator, out long nParentID)
        {
            return pOperator.AL(out nParentID) == 0;
        }

        /// <summary>
        /// Reads the base id with AL, then asks ZL about it and returns the string filled through
        /// the ref parameter, or an empty string if ZL leaves it unchanged.
        /// </summary>
        public static string aby(PPV pOperator)
        {
            string sRootName = string.Empty;
            long nParentID = 0L;
            long nPlaylistID = 0;
            Int32 nTemp = 0;
            Int32 nReserved = pOperator.AL(out nParentID);
            pOperator.ZL(nParentID, out nTemp, out nTemp, out nTemp, out nTemp, out nPlaylistID, out nTemp, out nTemp, out nTemp, out nTemp, ref sRootName, out nTemp, out nTemp);
            return sRootName;
        }

        public static Int32 I(long nRefTID, PPV pOperator, out long[] lstBaseID, out Int32 nCount)
        {
            Int32 BaseCount = 0;
            pOperator.YL(nRefTID, out BaseCount);
            // A negative count is clamped to 0, so the array request and loop then cover zero
            // entries instead of failing.
            if (BaseCount < 0)
            {
                BaseCount = 0;
            }
            nCount = BaseCount;
            lstBaseID = OGV.I(BaseCount);
            Int32 nStep = 0;
            long plid = 0;
            for (nStep = 0; nStep < BaseCount; ++nStep)
            {
                plid = 0;
                // An individual EL failure is not reported; that slot keeps the plid of 0 it was
                // reset to.
                Int32 nReserved = pOperator.EL(nRefTID, nStep, out plid);
                lstBaseID[nStep] = plid;
            }
            // Always returns 0; results are passed back only through the out parameters.
            return 0;
        }

        /// <summary>
        /// Lists ids by index: TL gives the count and HL each id. Any nonzero code throws
        /// InvalidOperationException, so a partial list is never returned.
        /// </summary>
        public static Int64[] abz(PPV pOperator)
        {
            System.Collections.Generic.List<long> ables = new System.Collections.Generic.List<long>();
            Int32 nCount;
            if (pOperator.TL(out nCount) == 0)
            {
                long lItemId;
                for (Int32 i = 0; i < nCount; ++i)
                {       
                    if (pOperator.HL(i, out lItemId) != 0)
                        throw new System.InvalidOperationException(DAV.I(21911));
                    ables.Add(lItemId);
                }           
            }
            else
                throw new System.InvalidOperationException(DAV.I(21911));
            return ables.ToArray();
        }

        /// <summary>
        /// Returns a snapshot array of a playlist's item ids. Because it is a copy, ClearPlaylist
        /// can delete items while looping over it without skipping any. Failures of YL or EL throw.
        /// </summary>
        public static Int64[] acc(PPV pOperator, long lPlaylistId)
        {
            System.Collections.Generic.List<long> ables = new System.Collections.Generic.List<long>();
            Int32 nCount;
            if (pOperator.YL(lPlaylistId, out nCount) != 0)
            {
                throw new System.InvalidOperationException(DAV.I(21952));
            }
            for (Int32 i = 0; i < nCount; ++i)
            {             
                Int64 itemId;
                if (pOperator.EL(lPlaylistId, i, out itemId) != 0)
                {
                    throw new System.InvalidOperationException(DAV.I(22047));
                }
                ables.Add(itemId);
            }
            return ables.ToArray();
        }

        public static bool I(PPV pOperator, POV pSource, NVV.MediaRecord item)
        {
            bool bResult = false;
            Int64 plid;
            Int32 nType;
            bool isPlaylist;
            // Records outside the two special categories return false without touching the device.
            if (TryGetSpecialPlaylistType(item.Category, out nType))
            {
                bResult = true;
                // When no playlist with this category exists, the lookup still passes back a fresh
                // candidate id in plid, and that id is used to create the playlist below.
                isPlaylist = RPV.I(pOperator, nType, out plid);
                if (!isPlaylist)
                {
                    string sName = string.Empty;
                    if (nType == (Int32)11)
                    {
                        sName = DAV.I(22132);
                    }
                    else if (nType == (Int32)34)
                    {
                        sName = DAV.I(22147);
                    }
                    System.DateTime sCreateDate = System.DateTime.Now;
                    // The KL result is not checked; the method returns true for any special
                    // category even if creation fails. The fifth argument is 1 only for the
                    // category-11 playlist.
                    int nResult = pOperator.KL(plid, (Int32)0, (Int32)0, (Int32)24, nType == (Int32)11 ? 1 : 0, 0, 0L, 0, nType, 0, (Int32)GYN.PL(sCreateDate), sName);
                }
            }
            return bResult;
        }

        public static BPV acd(PPV pOperator, long nID)
        {
            // GHV.I prepares the returned value; an nID of 0 skips the device query, and an
            // exception leaves the value as it was before the failing NW call.
            BPV IDVol = default(BPV);
            GHV.I(ref IDVol);
            if (nID != 0)
            {
                try
                {
                    int errorId = pOperator.NW(nID, out IDVol);
                }
                catch (System.Exception e)
                {
                    JKN.I(BTV.I(DAV.I(22164), e.Message), MKN.Error);
                }
            }
            return IDVol;
        }

        /// <summary>
        /// Returns null, not an empty list, when the operator is null; an exception partway through
        /// returns the playlists collected so far.
        /// </summary>
        public static System.Collections.Generic.List<VMV.BMV> aca(PPV operatorParam)
        {
            if (operatorParam == null)
            {
                JKN.I(DAV.I(22215), MKN.Error);
                return null;
            }

            System.Collections.Generic.List<VMV.BMV> vRet = new System.Collections.Generic.List<VMV.BMV>();
            try
            {
                int nPlNum = acb(operatorParam);
                int i = 0;
                for (i = 0; i < nPlNum; ++i)
                {
                    QPV ED = new QPV(0);
                    RPV.I(i, operatorParam, out ED);
                    bool spe = false;
                    string pn = string.Empty;
                    // A PL value of 1 marks a special playlist, whose name is fetched through SW
                    // as a hex string and decoded into vo by HexToBytes.
                    if (1 == ED.PL)
                    {
                        spe = true;
                        operatorParam.SW(ED.I, ED.PL, out pn);
                    }
                    DateTime dt = GYN.WL(ED.WL);

                    VMV.BMV vi = new VMV.BMV();
                    vi.I = ED.I;
                    vi.vl = ED.ii;
                    vi.vr = dt;
                    vi.vm = spe;
                    // DL and LL are both taken from ED.ig, so they are always equal for playlists
                    // read here.
                    vi.DL = (1 == ED.ig) ? true : false;
                    vi.vv = (SOV)ED.QL;
                    vi.LL = (1 == ED.ig) ? true : false;
                    if (!string.IsNullOrEmpty(pn))
                    {
                        vi.vo = HexToBytes(pn);
                    }
                    vRet.Add(vi);
                }
            }
            catch (System.Exception e)
            {
                JKN.I(BTV.I(DAV.I(22280), e.Message), MKN.Error);
            }
            return vRet;
        }

        public static bool I(PPV operatorParam, POV data)
        {
            try
            {
                long lBaseId;
                // Without a base id nothing is changed on the device and the method returns false.
                bool hasBase = RPV.I(operatorParam, out lBaseId);
                if (!hasBase)
                    return false;

                //获取设备上相关 item id 编号
                List<long> arrItemId = CollectDeviceItemIds(operatorParam, data);

                //将数据库中的资源项添加至设备
                System.Collections.Generic.ICollection<NVV.MediaRecord> items = data.Z(AllMediaCategories);
                foreach (NVV.MediaRecord item in items)
                {
                    // A record is treated as present if either its Id or its SyncId appears among
                    // the ids gathered from the device; only records matching neither are written.
                    if (!arrItemId.Contains(item.Id) && !arrItemId.Contains(item.SyncId))
                    {
                        // Each new record is written, attached under the base with WL, and, for
                        // podcasts and audiobooks, given a special playlist. Any write failure
                        // throws and ends in the catch below.
                        if (!RPV.I(operatorParam, item, item.Category)) throw new System.InvalidOperationException(DAV.I(21911));
                        //添加 itemid信息至设备信息库
                        if (!WL(operatorParam, item.SyncId)) throw new System.InvalidOperationException(DAV.I(21911));
                        //如果是书籍分类或者podcast分类
                        if (item.Category == ZALRELIN.Device.MediaCategoryType.CAT_PODCAST || item.Category == ZALRELIN.Device.MediaCategoryType.CAT_AUDIOBOOK)
                        {
                            bool bResult = RPV.I(operatorParam, data, item);
                        }
                    }
                }

                bool bAddedHistoryFlag = false;
                bool bRecentlyPlayedFlag = false;

                //遍历设备播放列表
                System.Collections.Generic.List<VMV.BMV> vSysplids = aca(operatorParam);
                System.Collections.Generic.ICollection<VMV.BMV> playlists = data.DL();
                bool bExistence = false;
                foreach (VMV.BMV dplayitem in vSysplids)
                {
                    // Playlists with the DL flag are skipped and are neither deleted nor merged.
                    if (dplayitem.DL)
                    {
                        continue;
                    }
                    bExistence = false;
                    foreach (VMV.BMV aplayitem in playlists)
                    {
                        if (dplayitem.I == aplayitem.I)
                        {
                            bExistence = true;
                            break;
                        }
                    }
                    //在设备上有而数据库中不存在，将此播放列表添加至待增加播放列表
                    if (!bExistence)
                    {
                        // A device playlist missing from the source is removed with FL unless its
                        // type is SOV.PL, SOV.VL or SOV.DL; those are appended to the source
                        // collection so the next loop processes them too.
                        if ((SOV.PL != dplayitem.vv) && (SOV.VL != dplayitem.vv) && (SOV.DL != dplayitem.vv))
                        {
                            operatorParam.FL(dplayitem.I);
                        }
                        else
                        {
                            playlists.Add(dplayitem);
                        }
                    }
                }
                //对那些不存在于播放列表的资源项进行再次判断增加
                {
                    foreach (VMV.BMV aplayitem in playlists)
                    {
                        long nPlayistID = aplayitem.I;
                        switch (aplayitem.vv)
                        {
                            case SOV.PL:
                                // Only the first SOV.PL playlist and the first SOV.VL playlist are
                                // updated; later ones of the same type are passed over by
                                // continue.
                                if (!bAddedHistoryFlag)                                
                                {
                                    bAddedHistoryFlag = true;
                                    UpdatePlaylistInfo(operatorParam, aplayitem, nPlayistID);
                                    SyncPlaylistItems(operatorParam, data, aplayitem);
                                }
                                continue;
                            case SOV.VL:
                                if (!bRecentlyPlayedFlag)
                                {
                                    bRecentlyPlayedFlag = true;
                                    UpdatePlaylistInfo(operatorParam, aplayitem, nPlayistID);
                                    SyncPlaylistItems(operatorParam, data, aplayitem);
                                }
                                continue;
                            default:
                                // Other playlists are updated only when LL is false;
                                // SyncPlaylistItems then applies its own further checks.
                                if (!aplayitem.LL)
                                {
                                    UpdatePlaylistInfo(operatorParam, aplayitem, nPlayistID);
                                    SyncPlaylistItems(operatorParam, data, aplayitem);
                                }
                                continue;
                        }
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                // Any exception from the steps above ends here with false; device changes already
                // made before the exception are not undone.
                JKN.Z(DAV.I(22369), e);
                return false;
            }
        }

        private static void SyncPlaylistItems(PPV operatorParam, POV data, VMV.BMV dplayitem)
        {
            // Each branch empties the playlist before refilling it, so a repeated run yields the
            // same contents instead of duplicates.
            switch (dplayitem.vv)
            {
                case SOV.PL:
                    {
                        //同步 历史记录
                        ClearPlaylist(operatorParam, dplayitem.I);
                        // The SOV.PL playlist is refilled with every podcast record, added by
                        // record Id.
                        foreach (NVV.MediaRecord media in data.Z(ZALRELIN.Device.MediaCategoryType.CAT_PODCAST))
                        {
                            bool bResult = RPV.I(operatorParam, dplayitem.I, media.Id);
                        }
                        break;
                    }
                case SOV.VL:
                    {
                        //最近添加
                        ClearPlaylist(operatorParam, dplayitem.I);
                        // The SOV.VL playlist is refilled with every audiobook record.
                        foreach (NVV.MediaRecord media in data.Z(ZALRELIN.Device.MediaCategoryType.CAT_AUDIOBOOK))
                        {
                            bool bResult = RPV.I(operatorParam, dplayitem.I, media.Id);
                        }
                        break;
                    }
                default:
                    {
                        // Only an ordinary playlist, with vv equal to SOV.I, LL false and vm
                        // false, is refilled from the source ids returned by data.LL.
                        if (!dplayitem.LL && dplayitem.vv == SOV.I && !dplayitem.vm)//非文件夹
                        {
                            System.Collections.Generic.ICollection<long> sdinfo = data.LL(dplayitem.I);
                            //同步从库中来的播放列表
                            ClearPlaylist(operatorParam, dplayitem.I);
                            foreach (long itemid in sdinfo)//新增
                            {
                                RPV.I(operatorParam, dplayitem.I, itemid);
                            }
                        }
                        break;
                    }
            }
        }

        private static void ClearPlaylist(PPV operatorParam, long playlistId)//清空播放列表
        {
            // acc throws if the playlist cannot be listed, and that exception propagates to the
            // updater's catch; a failure to remove a single item is only reported and the loop
            // continues.
            long[] orgpl = acc(operatorParam, playlistId);//原有播放列表
            for (Int32 i = 0; i < orgpl.Length; ++i)
            {
                long itemid = orgpl[i];
                if (false == RPV.Z(operatorParam, playlistId, itemid))
                {
                    JKN.I(DAV.I(22406), MKN.Error);
                }
            }
        }

        private static void UpdatePlaylistInfo(PPV operatorParam, VMV.BMV dplayitem, long realPlaylistId)
        {
            long plitleid = 0;
            int nmidi = 0;
            string fileTitle = string.Empty;
            // An existing playlist only has its name compared and, if different, rewritten through
            // GL; its items are handled separately by SyncPlaylistItems.
            if (RPV.I(operatorParam, realPlaylistId))
            {
                //有播放列表信息
                if (operatorParam.ZL(realPlaylistId, out nmidi, out nmidi, out nmidi, out nmidi, out plitleid, out nmidi, out nmidi, out nmidi, out nmidi, ref fileTitle, out nmidi, out nmidi) == 0)
                {
                    if (!string.Equals(dplayitem.vl, fileTitle))//名称不同
                    {
                        bool e = RPV.I(operatorParam, realPlaylistId, dplayitem.vl);//修改播放列表的名称
                    }
                }
                else
                {
                    JKN.I(DAV.I(22517), MKN.Error);
                }
            }
            else//为新增播放列表
            {
                //增加播放列表
                int nResult = operatorParam.KL(realPlaylistId, 0, 0, 0, dplayitem.vv == SOV.VL ? 1 : 0,
                    0, 0L, 0, (Int32)dplayitem.vv, 0,
                    (Int32)GYN.PL(dplayitem.vr), dplayitem.vl);
                if (nResult != 0)
                {
                    JKN.I(DAV.I(22517), MKN.Error);
                }
            }
        }

        /// <summary>
        /// Removes device items for which OOV.BL returns null. The base id is skipped even when it
        /// is absent from the source, and a failed removal is reported without stopping the loop.
        /// </summary>
        private static void RemoveItemsMissingFromSource(PPV operatorParam, OOV sourceDevice)
        {
            //设备的library
            long itemID = 0L;
            bool re = RPV.I(operatorParam, out itemID);
            long iavcId;
            long[] alliid = abz(operatorParam);//获取所有itemid
            for (Int32 i = 0; i < alliid.Length; ++i)
            {
                iavcId = alliid[i];
                if (null == sourceDevice.BL(iavcId))//item在来源设备中不存在
                {
                    if (itemID == iavcId)//是itemid
                    {
                        continue;//不能删除
                    }
                    if (operatorParam.FL(iavcId) != 0)
                    {
                        JKN.I(DAV.I(22610), MKN.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Walks device items from the last index down to 0, so if a removal shifts later entries
        /// down, the entries still to be visited keep their indexes. The returned list holds source
        /// record Ids, not device ids.
        /// </summary>
        private static List<long> CollectDeviceItemIds(PPV opertorParam, POV myMya)
        {
            List<long> arrIid = new List<long>();
            Int32 nCount = opertorParam.BW();
            for (Int32 i = nCount - 1; i >= 0; --i)
            {
                BPV item;
                string name;
                if (opertorParam.VW(i, out item, out name) == 0)
                {
                    // A device item with no matching source record is removed from every playlist
                    // first and then removed itself, using the category mapped from item.OL.
                    NVV.MediaRecord media = myMya.I(item.I);
                    if (media == null)//设备上的记录数据库里没有 
                    {
                        RemoveItemFromPlaylists(opertorParam, item);
                        ZALRELIN.Device.MediaCategoryType category = RPV.I((int)item.OL);
                        if (!RPV.I(opertorParam, item.I, category))
                        {
                            throw new System.InvalidOperationException(DAV.I(21911));
                        }
                    }
                    else
                    {
                        // The source record's Id is collected, which is what the updater compares
                        // against Id and SyncId.
                        arrIid.Add(media.Id);
                        string nameOne = name;
                        string[] pat = new string[] { DAV.I(22705) };
                        // The device name is split on the DAV.I(22705) text and only the part
                        // before the first separator is compared with the source title. Example: a
                        // name of "Song" followed by the separator and "x" compares as "Song".
                        string[] patt = nameOne.Split(pat, StringSplitOptions.None);
                        if (patt.Length > 0)
                        {
                            string titleOne = patt[0];
                            if (!string.Equals(media.Title, titleOne))//名称不相等
                            {
                                // A differing title is rewritten with the category chosen from
                                // item.OL; a failure throws, and so does a failed VW read below.
                                if (!RPV.I(opertorParam, item.I, (Int32)item.OL, media.Title))
                                {
                                    throw new System.InvalidOperationException(DAV.I(21911));
                                }
                            }
                        }
                        else
                        {
                            throw new System.InvalidOperationException(DAV.I(21911));
                        }
                    }
                }
                else
                {
                    throw new System.InvalidOperationException(DAV.I(21911));
                }
            }
            return arrIid;
        }

        private static void RemoveItemFromPlaylists(PPV operatorParam, BPV item)
        {
            long plid;
            long[] allBase = abz(operatorParam);//获取所有base
            for (Int32 i = 0; i < allBase.Length; ++i)
            {
                plid = allBase[i];
                long itemId;
                long[] allItmeID = acc(operatorParam, plid);//获取playlis中所有的itemID  
                for (Int32 j = 0; j < allItmeID.Length; ++j)
                {
                    itemId = allItmeID[j];
                    // Because of the short-circuit, DW runs only for the matching item, and a
                    // failed removal is reported without stopping the scan.
                    if (itemId == item.I && operatorParam.DW(plid, item.I) != 0)
                    {
                        JKN.I(DAV.I(22716), MKN.Error);
                    }
                }
            }
        }
        #endregion

        public static int I(PPV operatorParam, long parentID, out long parent)//通过设备上parentID获取父亲
        {
            parent = 0L;
            // parent is reset to 0 before OW writes it, and OW's code is returned unchanged for
            // the caller to check.
            return operatorParam.OW(parentID, out parent);
        }

        public static Int32 acb(PPV operatorParam)
        {
            Int32 allCount = 0;
            // TL's return code is ignored; aca relies on the count alone.
            Int32 erro_id = operatorParam.TL(out allCount);
            return allCount;
        }

        public static Int32 Z(PPV operatorParam)//所有资源项个数
        {
            Int32 nCount = 0;
            nCount = operatorParam.BW();
            return nCount;
        }

        public static Int32 Z(PPV operatorParam, Int32 playListID)//通过播放列表编号获取资源项个数
        {
            Int32 nCount = 0;
            nCount = operatorParam.QW(playListID);
            return nCount;
        }

        /// <summary>
        /// Chooses an APV value by exact category match, so a combined flag value falls to default
        /// and gives APV.I, the same as CAT_MEDIA_CLASSIFY. The compilation test is also an
        /// equality test, while the XL callers bit-test the compilation flag.
        /// </summary>
        private static APV GetMediaKind(ZALRELIN.Device.MediaType nType, ZALRELIN.Device.MediaCategoryType ntClass)
        {
            switch (ntClass)
            {
                case ZALRELIN.Device.MediaCategoryType.CAT_MEDIA_CLASSIFY: return APV.I;
                case ZALRELIN.Device.MediaCategoryType.CAT_AUDIOBOOK:
                    {
                        if (nType == ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM)
                        {
                            return APV.LL;
                        }
                        else
                        {
                            return APV.DL;
                        }
                    }
                case ZALRELIN.Device.MediaCategoryType.CAT_VIDEO: return APV.WL;
                case ZALRELIN.Device.MediaCategoryType.CAT_MOVIE_CLIP: return APV.OL;
                case ZALRELIN.Device.MediaCategoryType.CAT_IPOD: return APV.PL;
                case ZALRELIN.Device.MediaCategoryType.CAT_PODCAST:
                    {
                        if (nType == ZALRELIN.Device.MediaType.MEDIA_TYPE_COMPILATION_ALBUM)
                        {
                            return APV.BL;
                        }
                        else
                        {
                            return APV.QL;
                        }
                    }
                case ZALRELIN.Device.MediaCategoryType.CAT_MUSIC: return APV.Z;
                case ZALRELIN.Device.MediaCategoryType.CAT_VIDEO_PODCAST: return APV.VL;
                default: return APV.I;
            }
        }

        private static uint GetExtensionCode(string sExtension)
        {
            // Passes the extension to KAR.I as given, without the reversing and prefixing the XL
            // callers apply.
            return KAR.I(sExtension);
        }

        public static string acg(string ssExt)
        {
            // Lookup uses the lowercased extension, but an unknown extension is reported with the
            // caller's original text.
            string sRet = ssExt.ToLower();
            if (extensionKinds == null)
            {
                // Twelve extensions fall into seven groups; four share group 0 and three share
                // group 1, so those extensions get the same returned text.
                Dictionary<string, Int32> kinds = new Dictionary<string, Int32>(12);
                kinds.Add(DAV.I(22809), 0);
                kinds.Add(DAV.I(22818), 0);
                kinds.Add(DAV.I(22827), 0);
                kinds.Add(DAV.I(22836), 0);
                kinds.Add(DAV.I(22845), 1);
                kinds.Add(DAV.I(22854), 1);
                kinds.Add(DAV.I(22863), 1);
                kinds.Add(DAV.I(22872), 2);
                kinds.Add(DAV.I(22881), 3);
                kinds.Add(DAV.I(22890), 4);
                kinds.Add(DAV.I(22899), 5);
                kinds.Add(DAV.I(22908), 6);
                extensionKinds = kinds;
            }
            Int32 nKind;
            // A known extension returns the text for its group. Example: the extension at
            // DAV.I(22854) is in group 1 and returns DAV.I(22942). An unknown one falls through to
            // the report and returns an empty string.
            if (extensionKinds.TryGetValue(sRet, out nKind))
            {
                switch (nKind)
                {
                    case 0:
                        return DAV.I(22917);
                    case 1:
                        return DAV.I(22942);
                    case 2:
                        return DAV.I(22963);
                    case 3:
                        return DAV.I(22982);
                    case 4:
                        return DAV.I(23001);
                    case 5:
                        return DAV.I(23020);
                    case 6:
                        return DAV.I(23037);
                    default:
                        break;
                }
            }
            JKN.I(BTV.I(DAV.I(23048), ssExt), MKN.Error);
            return string.Empty;
        }

        public static bool I(string sPath, Int32 nDevicePTPEvent, Int32 trackId)
        {
            bool bResult = true;
            // A missing file gives false and a report without creating any operator.
            if (File.Exists(sPath))
            {
                // Device event value 1 selects SPV.I; every other value uses SPV.Z.
                SPV etFileType = SPV.Z;
                if (nDevicePTPEvent == 1)
                {
                    etFileType = SPV.I;
                }
                try
                {
                    PPV rpvOp;
                    using (FileStream mydataStream = new FileStream(sPath, FileMode.Open))
                    {
                        // The checked cast throws OverflowException for a stream longer than
                        // Int32.MaxValue bytes, which the catch below turns into false.
                        byte[] dataStreamArray = JAV.I((int)checked(mydataStream.Length));
                        int numBytesRead = mydataStream.Read(dataStreamArray, 0,
                                                (int)mydataStream.Length);

                        // A new operator is created for each call and is not released in this
                        // method; the result depends only on DL returning 0.
                        rpvOp = RPV.I();
                        bResult = (rpvOp.DL(dataStreamArray, (int)mydataStream.Length, etFileType, trackId) == 0);

                        mydataStream.Close();
                    }

                }
                catch (System.Exception E)
                {
                    bResult = false;
                    JKN.I(E);
                    return bResult;
                }
            }
            else
            {
                bResult = false;
                JKN.I(string.Format(DAV.I(23115), sPath), MKN.Error);
            }
            return bResult;
        }

        public static PPV I(POV srcDevice, JVL myDevice, string dstpath)
        {
            PPV dbOperator = HHV.I;
            // The device's major version, protocol string, extra information and name are passed
            // to the setup overload; if setup fails the method returns null.
            if (RPV.I(myDevice.I.I.Major, myDevice.I.Z, myDevice.I.BL, myDevice.I, out dbOperator))
            {
                System.Collections.Generic.ICollection<NVV.MediaRecord> items = srcDevice.Z(AllMediaCategories);
                System.Collections.Generic.ICollection<VMV.BMV> playlists = srcDevice.DL();

                //写入媒体资源
                foreach (NVV.MediaRecord item in items)
                {
                    // Every source record is written before any playlist so playlist entries can
                    // refer to existing ids; the first failure throws InvalidOperationException to
                    // the caller.
                    if (!RPV.I(dbOperator, item, item.Category))
                        throw new System.InvalidOperationException(DAV.I(23182));
                }

                foreach (VMV.BMV item in playlists)
                {
                    // Only the first playlist with DL set is treated as the master: the base id is
                    // passed to Z(PPV, long), and the master playlist then receives every record.
                    if (item.DL)//master base
                    {
                        long pProtype;
                        if (RPV.I(dbOperator, out pProtype))
                        {
                            RPV.Z(dbOperator, pProtype);
                        }
                        WritePlaylist(dbOperator, item, items);

                        break;
                    }
                }

                bool isAddedHistory = false;
                bool isRecentlyPlayed = false;
                foreach (VMV.BMV item in playlists)
                {
                    SOV et = item.vv;
                    // As in the updater, only the first SOV.PL playlist, filled with podcasts, and
                    // the first SOV.VL playlist, filled with audiobooks, are written.
                    if (et == SOV.PL)
                    {
                        if (!isAddedHistory)
                        {
                            isAddedHistory = true;
                            WritePlaylist(dbOperator, item, srcDevice.Z(ZALRELIN.Device.MediaCategoryType.CAT_PODCAST));
                        }
                        continue;
                    }
                    else if (et == SOV.VL)
                    {
                        if (!isRecentlyPlayed)
                        {
                            isRecentlyPlayed = true;
                            WritePlaylist(dbOperator, item, srcDevice.Z(ZALRELIN.Device.MediaCategoryType.CAT_AUDIOBOOK));
                        }
                        continue;
                    }
                    else
                    {
                        // Other playlists with LL false are written with their source ids; this
                        // branch can also reach the master playlist when its vv is neither SOV.PL
                        // nor SOV.VL.
                        if (!item.LL)//非文件夹
                        {
                            //写入播放列表信息
                            if (!RPV.I(dbOperator, item)) throw new System.InvalidOperationException(DAV.I(23182));
                            //写入播放列表音符
                            foreach (long sub in srcDevice.LL(item.I))
                            {
                                RPV.I(dbOperator, item.I, sub);
                            }
                        }
                        continue;
                    }
                }
                // The finished database is exported through the file-type overload into the stream
                // from QL. Its bool result is not checked, and the using block closes the stream
                // even if the export throws.
                using (Stream newFile = myDevice.I.QL(dstpath, VVL.Z))
                {
                    bool bResult = RPV.I(dbOperator, myDevice.I.Z, myDevice.I, newFile);
                }
                // The caller owns the returned operator and should pass it to I(PPV) when done.
                return dbOperator;
            }
            return null;
        }

        #region 写入数据库辅助方法
        private static void WritePlaylist(PPV pOperator, VMV.BMV item, System.Collections.Generic.ICollection<NVV.MediaRecord> items)
        {
            //写入播放列表信息
            if (!RPV.I(pOperator, item))
                throw new System.InvalidOperationException(DAV.I(23182));

            //写入播放列表音符
            AddItemsToPlaylist(pOperator, item.I, items);
        }
        private static void AddItemsToPlaylist(PPV pOperator, long lPid, System.Collections.Generic.ICollection<NVV.MediaRecord> items)
        {
            // Adds by record Id and ignores each call's result, so a failed addition does not stop
            // the rest.
            foreach (NVV.MediaRecord media in items)
            {
                RPV.I(pOperator, lPid, media.Id);
            }
        }
        #endregion

        /// <summary>
        /// Looks for a device playlist whose category value equals ucMediaType and returns true
        /// with the first one found. Otherwise it returns false and passes back a candidate id for
        /// a new playlist.
        /// </summary>
        public static bool I(PPV pOperator, Int32 ucMediaType, out long lPlaylistID)
        {
            bool isExist = false;
            Int32 nCount;
            System.Collections.Generic.List<long> lIDs = new System.Collections.Generic.List<long>();
            lIDs.Clear();
            lPlaylistID = 0;
            if (pOperator.TL(out nCount) == 0)
            {
                string sName = string.Empty;
                Int32 ptemp, nMid, nSortOrder, nCreate, nCategory, nCount_child, nReserved;
                long lPlID, lParentID;
                //遍历设备播放列表
                for (Int32 i = 0; i < nCount; ++i)
                {
                    // An index whose HL call fails is skipped, so its id is not in lIDs and cannot
                    // be detected as a collision.
                    if (pOperator.HL(i, out lPlID) == 0)
                    {
                        lIDs.Add(lPlID);
                        pOperator.ZL(lPlID, out ptemp, out nMid, out nSortOrder, out nCreate, out lParentID, out nCount_child, out nCategory, out nReserved, out nReserved, ref sName, out nReserved, out nReserved);
                        //查找是否有此播放列表
                        if (nCategory == ucMediaType)
                        {
                            lPlaylistID = lPlID;
                            return true;
                        }
                    }
                }
            }
            if (!isExist)
            {
                IdMatcher yt = new IdMatcher();
                isExist = false;
                Int32 n = 0;
                yt.Value = 0L;
                // Tries up to three candidates from VIV.adk, stopping at the first one not already
                // in lIDs and sleeping 50 ms after each collision. If all three collide, the third
                // candidate is still returned.
                for (n = 0; n < 3; ++n)
                {
                    yt.Value = VIV.adk();
                    int nFound = lIDs.FindIndex(new System.Predicate<long>(yt.Matches));
                    if (nFound < 0)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(50);
                }
                lPlaylistID = yt.Value;
            }
            return false;
        }

        /// <summary>
        /// Holds the value being searched for so that Matches can be passed to FindIndex as a
        /// Predicate&lt;long&gt;; Value is changed before each search.
        /// </summary>
        private sealed class IdMatcher
        {
            internal long Value;

            public IdMatcher() { }

            internal bool Matches(long res)
            {
                return res == Value;
            }
        }

        /// <summary>
        /// 依据设备类型，获取媒体资源所在类型
        /// </summary>
        /// <param name="nDeviceClass"></param>
        /// <returns></returns>
        public static ZALRELIN.Device.MediaCategoryType I(Int32 nDeviceClass)
        {
            // Tests run in order, and && binds tighter than ||, so each range test groups as
            // written. Ranges are half-open: 300 gives CAT_PODCAST, 2047 gives CAT_MOVIE_CLIP, and
            // 4096 or 0 falls through to CAT_NULL.
            if (nDeviceClass == 1)
            {
                return ZALRELIN.Device.MediaCategoryType.CAT_MEDIA_CLASSIFY;
            }
            else if (nDeviceClass == 2 || nDeviceClass == 3)
            {
                return ZALRELIN.Device.MediaCategoryType.CAT_MUSIC;
            }
            else if (nDeviceClass == 12 || nDeviceClass == 8204
                 || nDeviceClass == 8198 || nDeviceClass == 8196 || nDeviceClass >= 128 && nDeviceClass < 256)
            {
                return ZALRELIN.Device.MediaCategoryType.CAT_AUDIOBOOK;
            }
            else if (nDeviceClass >= 2048 && nDeviceClass < 4096)
            {
                return ZALRELIN.Device.MediaCategoryType.CAT_VIDEO;
            }
            else if (nDeviceClass == 2097152 || nDeviceClass == 2097153 || nDeviceClass == 2097154 || nDeviceClass >= 256 && nDeviceClass < 512)
            {
                return ZALRELIN.Device.MediaCategoryType.CAT_PODCAST;
            }
            else if (nDeviceClass == 35 || nDeviceClass >= 512 && nDeviceClass < 1024)
            {
                return ZALRELIN.Device.MediaCategoryType.CAT_VIDEO_PODCAST;
            }
            else if (nDeviceClass >= 1024 && nDeviceClass < 2048)
            {
                return ZALRELIN.Device.MediaCategoryType.CAT_MOVIE_CLIP;
            }
            return ZALRELIN.Device.MediaCategoryType.CAT_NULL;
        }
    }
}
