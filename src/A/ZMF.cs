/*
 * Implements the HMH file operations for a CNF connection by forwarding them to the WEB client of
 * the connection's current device session. Transfers return RLK or HEF tasks that are already
 * started. Entry lookups wrap the client's record in an ANF, and each listing method runs LB on
 * every child path the client returns. UB supplies one shared combiner that joins device paths
 * with '/'.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using IOSHelper;
using ZALRELIN;
using ZALRELIN.Device;

namespace A
{
    class ZMF : HMH
    {
        internal ZMF(CNF connection)
        {
            this.connection = connection;
        }
        internal const string xd = "S_IFDIR";
        /// <summary>
        /// Path joiner for device paths: the separator is '/', and YTK.AB does the joining.
        /// </summary>
        private class PathCombiner : IMH
        {
            public char Z
            {
                get
                {
                    return '/';
                }
            }

            public string I(string first, string second)
            {
                return YTK.AB(first, second);
            }
        }

        private CNF connection;
        /// <summary>
        /// One static instance is shared by every ZMF; it holds no fields.
        /// </summary>
        private static PathCombiner pathCombiner = new ZMF.PathCombiner();
        /// <summary>
        /// Gets a task from the client and starts it with FB before returning, so the caller
        /// receives a task already running. Z does the same for a VYJ source.
        /// </summary>
        public MMK I(string path, ZYJ target, BKK callback, object state)
        {
            RLK task = FileClient.EB(path, target, callback, state);
            task.FB();
            return task;
        }
        public MMK Z(string path, VYJ source, BKK callback, object state)
        {
            RLK task = FileClient.EB(path, source, callback, state);
            task.FB();
            return task;
        }
        /// <summary>
        /// Returns the client's stream directly; the caller owns it and must dispose it.
        /// </summary>
        public Stream DB(string path, PUK mode, FileOptions options)
        {
            return FileClient.DB(path, mode, options);
        }
        /// <summary>
        /// Renames within the same folder. For example, path a/b.txt with new name c.txt is
        /// combined into a/c.txt, with any backslash from Path.Combine turned into '/', before the
        /// client moves it.
        /// </summary>
        public bool HB(string path, string newName)
        {
            string newPath = Path.Combine(Path.GetDirectoryName(path), newName);
            newPath = newPath.Replace('\\', '/');
            return FileClient.DB(path, newPath);
        }
        public MMK IB(string source, string destination, bool overwrite, BKK callback, object state)
        {
            return FileClient.DB(source, destination, overwrite, callback, state);
        }
        /// <summary>
        /// Gives the size from LB's entry, or 0 when LB finds nothing, so a missing path and an
        /// empty file both give 0.
        /// </summary>
        public long MB(string path)
        {
            JMH entry = LB(path);
            if (entry != null)
            {
                return entry.AB;
            }
            return 0L;
        }
        public bool NB(string path)
        {
            return FileClient.IB(path);
        }
        public bool PB(string path)
        {
            return FileClient.EB(path);
        }
        public bool PB(string path, bool recursive)
        {
            return FileClient.EB(path);
        }
        /// <summary>
        /// True if GB or HB on the client reports true for the path; HB is tried only when GB is
        /// false.
        /// </summary>
        public bool JB(string path)
        {
            if (FileClient.GB(path))
            {
                return true;
            }
            if (FileClient.HB(path))
            {
                return true;
            }
            return false;
        }
        public string KB(string path)
        {
            return string.Empty;
        }
        /// <summary>
        /// Builds an ANF from the client's info record, with a flag saying whether the client's
        /// listing for the path has more than zero items. Returns null when no info comes back.
        /// </summary>
        public JMH LB(string path)
        {
            WEB.VEB info = FileClient.EB(path);
            if (info != null)
            {
                return new ANF(info, ((int)HOF.I(FileClient.DB(path)) > 0));
            }
            return null;
        }
        /// <summary>
        /// QB, RB and SB differ only in which client listing they use. Each child gets its own LB
        /// lookup, so a child with no info adds a null element to the result.
        /// </summary>
        public JMH[] QB(string path)
        {
            List<JMH> entries = new List<JMH>();
            string child;
            string[] children = FileClient.EB(path);
            int index = 0;
            while (index < (int)HOF.I(children))
            {
                child = children[index];
                entries.Add(LB(child));
                index++;
            }
            return entries.ToArray();
        }
        public JMH[] RB(string path)
        {
            List<JMH> entries = new List<JMH>();
            string child;
            string[] children = FileClient.DB(path);
            int index = 0;
            while (index < (int)HOF.I(children))
            {
                child = children[index];
                entries.Add(LB(child));
                index++;
            }
            return entries.ToArray();
        }
        public JMH[] SB(string path)
        {
            List<JMH> entries = new List<JMH>();
            string child;
            string[] children = FileClient.DB(path, XEB.All);
            int index = 0;
            while (index < (int)HOF.I(children))
            {
                child = children[index];
                JMH entry = LB(child);
                entries.Add(entry);
                index++;
            }
            return entries.ToArray();
        }
        public MMK EB(VYJ source, string path, Size size, BKK callback, object state)
        {
            return null;
        }
        /// <summary>
        /// Starts an HEF task with this object, both paths, the progress sink and the callback, and
        /// returns it already running.
        /// </summary>
        public MMK FB(string source, string destination, BKK callback, WMH progress, object state)
        {
            HEF task = new HEF(this, source, destination, progress, callback, state);
            task.FB();
            return task;
        }
        /// <summary>
        /// Looked up on every use, so it follows the connection's current session; a null session
        /// makes this throw NullReferenceException.
        /// </summary>
        private WEB FileClient
        {
            get
            {
                return connection.DeviceSession.I;
            }
        }
        public IMH UB
        {
            get
            {
                return pathCombiner;
            }
        }
    }
}
