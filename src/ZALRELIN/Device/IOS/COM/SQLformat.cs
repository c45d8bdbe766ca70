/*
 * Plain data holders with no methods, for a parsed SQLite database file: one class for the file
 * header, one for each b-tree page, and small records for free regions and illegal cells collected
 * in each page's lists.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.COM
{
    public class SQLitehead
    {
        public byte[] Headsign = new byte[16];
        /// <summary>
        /// The trailing numbers give each field's width in bytes; with the two arrays they add up
        /// to 16+2+6+16+60 = 100 bytes.
        /// </summary>
        public short Pagesize;   //2
        public byte Writever;    //1
        public byte Readver;     //1
        public byte Filesize;    //1
        public byte Internalcellmaxsize; //1
        public byte Internalcellminsize; //1
        public byte Leafcellminsize; //1
        public int Filechangecount; //4
        public int Headsize; //4
        public int Firstfreepage; //4
        public int Freepagecount; //4
        public byte[] Headend = new byte[60];
    }
    public class Illegalcell
    {
        /// <summary>
        /// Stores a cell range by its two bounds, not by offset and length as Freeregion does.
        /// </summary>
        public ushort Startaddr;
        public ushort Endaddr;
    }
    public class Freeregion
    {
        /// <summary>
        /// Offset and length are both ushort, so each is at most 65535.
        /// </summary>
        public ushort Freeaddr;
        public ushort Freesize;
    }
    public class Page
    {
        public uint Pagestart;
        public bool Pagesql;  //페지가 자랑는DB체크
        public int Pagehead = 8;  //페지web첫위치 int=-1페지비DB    체0등가 8 체3등가 12
        public Btreetype Treetype = Btreetype.IndextreeInternal;  //페지web종류(0x02,0x05,0x0A,0x0D)
        public ushort Firstfreeregion; //페지에제일처음운방구역
        public ushort Pagecellnum;    //페지에포컴한프트수
        public ushort Datastart;   //페지에자료내용이비로하는지점주소
        public byte Fragment;    //페지조각수
        public uint Rightpagenum;   //인데스의마해첫주소
        public ushort[] Dataaddrs;   //프트데이터주소(보통8030, 9080, ...)
        public bool Addrsorder = true;   //프트주소가슨의류화했는가를탐지
        public byte[] Pagedata;    //페지자료
        public List<Freeregion> Freegegionlist = new List<Freeregion>(); //페지에운방구역리스트
        public List<Illegalcell> Illegalcelllist = new List<Illegalcell>(); //페지에불법프트리스트

    }
}
