/*
 * Holds the entries of one ZPV and gives string-keyed lookup, creation and removal. The ZJP
 * interface members convert object keys through NGV.I and forward them to the typed methods. New
 * entries are created pending and tied to the owning ZPV. Changes passed to CX can trigger CG on
 * the owner.
 */
namespace A
{
    using ZALRELIN.Device;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    
    internal class GPV : DataItemList<EPV, GJP>, ZJP, ICollection, IEnumerable
    {
        private ZPV podcast;
        
        internal GPV(ZPV podcast)
        {
            this.podcast = podcast;
        }
        
        protected override void CX(HKQ change)
        {
            // The base list handles the change first. Afterwards, only change kinds MKQ.DL, MKQ.I
            // and MKQ.Z, and only while the owner's WY is RKQ.I, lead to podcast.CG(); all other
            // kinds end here.
            base.CX(change);
            MKQ kind = change.I;
            if (((kind != MKQ.DL) 
                        && ((kind != MKQ.I) 
                        && (kind != MKQ.Z))))
            {
            }
            else if ((this.podcast.WY == RKQ.I))
            {
                this.podcast.CG();
            }
        }
        
        GJP ZJP.Z(object categoryKey, object mediaKey)
        {
            return this.Z(NGV.I(categoryKey), NGV.I(mediaKey));
        }
        
        public EPV Z(string categoryKey, string mediaKey)
        {
            // The entry is pending with order 0, so its updates and deletes are settled locally
            // until its first SRN.Z task completes.
            EPV episode = new EPV(this.podcast, categoryKey, mediaKey, true);
            this.Add(episode);
            return episode;
        }
        
        GJP ZJP.DN(object key)
        {
            return this.DN(NGV.I(key));
        }
        
        public GJP DN(string key)
        {
            // Linear scan that returns the first entry whose id NL matches through YTV.I, or null.
            foreach (GJP item in (IEnumerable<GJP>)this)
            {
                EPV episode = IGV.I(item);
                if (YTV.I(episode.NL, key))
                {
                    return episode;
                }
            }
            return null;
        }
        
        bool ZJP.LN(object key)
        {
            return this.LN(NGV.I(key));
        }
        
        public bool LN(string key)
        {
            // Walks from the end and removes at most one entry, the matching entry with the
            // highest index, then returns at once.
            for (int i = (this.Count - 1); (i >= 0); i--)
            {
                EPV episode = this[i];
                if (YTV.I(episode.NL, key))
                {
                    this.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Casts base items through IGV.I; ZJP.get_DR below returns the uncast base item.
        /// </summary>
        [IndexerName("DR")]
        public EPV this[int index]
        {
            get
            {
                return IGV.I(base[index]);
            }
            set
            {
                base[index] = value;
            }
        }
        
        bool ZJP.CI(GJP item)
        {
            return this.Contains(item);
        }
        
        void ZJP.Clear()
        {
            this.Clear();
        }
        
        bool ZJP.UI(GJP item)
        {
            return this.Remove(item);
        }
        
        void ZJP.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        
        GJP ZJP.get_DR(int index)
        {
            return base[index];
        }
    }
}
