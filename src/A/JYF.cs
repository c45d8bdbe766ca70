/*
 * Serves file operations on the device by forwarding each path call to UFB, the object behind
 * owner.VC.I, which is looked up again on every access. EK wraps a path's value set in LYF. The
 * listing methods read a folder's names, drop empty ones and those failing two SCG.I checks, look
 * up each remaining name with EK and filter by kind. Long operations return tasks on which IB has
 * already been called. Paths use '/' as separator, and the shared PathHelper joins them with
 * RPK.AB.
 */
using System;
namespace A
{
using System.Collections.Generic;
using System.Drawing;
using System.IO;

    class JYF : RAI, DBI
    {
        /// <summary>
        /// Source of the device connection behind UFB and the owner returned by PS.
        /// </summary>
        NYF owner;

        internal JYF(NYF owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Static, so every instance shares one helper; it holds no state.
        /// </summary>
        static PathHelper pathHelper = new PathHelper();

        /// <summary>
        /// Builds the task with UFB.EB and calls IB on it before returning it; IF does the same for
        /// a single item.
        /// </summary>
        public AGK WJ(string path, UJL options, ZALRELIN.Device.SyncCompletedHandler handler, object state)
        {
            ITK conn_comms = UFB.EB(path, options, handler, state);
            bool comms_connect = conn_comms.IB();
            return conn_comms;
        }
 
	    public AGK IF(string path, YIL item, ZALRELIN.Device.SyncCompletedHandler handler, object state)
	    {
            ITK connect_comms = UFB.EB(path, item, handler, state);
            connect_comms.IB();
            return connect_comms;
	    }

        public Stream EB(string path, ZIL mode, FileOptions options)
        {
            return UFB.DB(path, mode, options);
        }
 
	    /// <summary>
	    /// Returns false when the lookup is null or its FJ flag is false. For kind QYE.AB it calls
	    /// the same two-argument UFB.DB overload that IK(path) uses with true, and for QYE.Z the
	    /// one-argument form; any other kind gives false.
	    /// </summary>
	    public bool GF(string path)
	    {
            GYE file_comms = UFB.DB(path);
	        
            if (file_comms != null)
	        {
	            if (file_comms.FJ)
	            {
	                QYE media_information = file_comms.UI;
	                
	                switch (media_information)
	                {
	                    case QYE.AB:
	                        return UFB.DB(path, true);
	                        
	                    case QYE.Z:
	                        return UFB.DB(path);
	                        
	                    default:
	                        return false;
	                }
	            }
	        }
	        
	        return false;
	    }

        /// <summary>
        /// Renames within the same folder. On Windows, Path.GetDirectoryName returns backslash
        /// separators, such as \Media for /Media/a.txt, so the joined path is turned back to '/'
        /// before the call.
        /// </summary>
        public bool BK(string path, string newName)
        {
            string new_new_file = RPK.AB(Path.GetDirectoryName(path), newName);
            
            new_new_file = new_new_file.Replace('\\', '/');
            return UFB.DB(path, new_new_file);
        }

	    public AGK CK(string source, string destination, bool option, ZALRELIN.Device.SyncCompletedHandler handler, object state)
	    {
	        return UFB.DB(source, destination, option, handler, state);
	    }
	    
	    /// <summary>
	    /// Returns the size from EK, or 0 when the lookup fails, so a missing path and an empty
	    /// entry look the same.
	    /// </summary>
	    public long FK(string path)
	    {
	        ABI file_information = EK(path);

	        if (file_information != null)
	        {
	            return file_information.AB;
	        }
	        
	        return 0L;
	    }

	    public bool GK(string path)
	    {
	        return UFB.HB(path);
	    }
	    
	    /// <summary>
	    /// The one-argument form passes true for the recursive flag.
	    /// </summary>
	    public bool IK(string path)
	    {
	        return UFB.DB(path, true);
	    }

	    public bool IK(string path, bool recursive)
	    {
	        return UFB.DB(path, recursive);
	    }

	    /// <summary>
	    /// True when either UFB.FB or UFB.GB holds for the path.
	    /// </summary>
	    public bool FJ(string path)
	    {
	        if (UFB.FB(path))
	        {
	            return true;
	        }
	        
	        if (UFB.GB(path))
	        {
	            return true;
	        }
	        
	        return false;
	    }

	    public string DK(string path)
	    {
	        return string.Empty;
	    }

	    /// <summary>
	    /// Only a status of CCF.I yields an entry; any other status returns null, which FK and the
	    /// listing methods treat as not found.
	    /// </summary>
	    public ABI EK(string path)
	    {
	        TQK file_information_www = null;
	        
	        if (UFB.DB(path, ref file_information_www) == CCF.I)
	        {
	            return new LYF(path, file_information_www);
	        }
	        
	        return null;
	    }

	    /// <summary>
	    /// Keeps entries of kind NJL.AB. Each name is joined to path and looked up with EK, so one
	    /// listing costs one lookup per name; a failed list call gives an empty array.
	    /// </summary>
	    public ABI[] JK(string path)
	    {
	        List<ABI> file_information_items = new List<ABI>();
	        ICollection<string> file_list = null;
	        
	        if (UFB.DB(path, ref file_list))
	        {
	            foreach (string file in file_list)
	            {
	                if (!string.IsNullOrEmpty(file))
	                {
	                    if (SCG.I(file, VZF.I(1048)))
	                    {
	                        if (SCG.I(file, VZF.I(172912)))
	                        {
                                string file_www = RPK.AB(path, file);
	                       
                                ABI info_file = EK(file_www);
                                if (info_file != null && info_file.HB == NJL.AB)
		                        {
		                            file_information_items.Add(info_file);
		                        }
		                    }
		                }
		            }
	            }
	        }
	        
	        return file_information_items.ToArray();
	    }

    	/// <summary>
    	/// Same filter as JK, but keeps entries of kind NJL.Z, the kind NHB descends into.
    	/// </summary>
    	public ABI[] KK(string path)
    	{
            List<ABI> file_information_items = new List<ABI>();
	        ICollection<string> file_list = null;
	        
	        if (UFB.DB(path, ref file_list))
	        {
	            foreach (string file in file_list)
	            {
	                if (!string.IsNullOrEmpty(file))
	                {
	                    if (SCG.I(file, VZF.I(1048)))
	                    {
	                        if (SCG.I(file, VZF.I(172912)))
	                        {
                                string file_www = RPK.AB(path, file);
	                       
                                ABI info_file = EK(file_www);
	                            if (info_file != null)
		                        {
		                            if (info_file.HB == NJL.Z)
		                            {
		                                file_information_items.Add(info_file);
		                            }
		                        }
		                    }
		                }
		            }
		        }
	        }
	        
	        return file_information_items.ToArray();
    	}

    /// <summary>
    /// Walks the tree depth first: for an entry of kind NJL.Z, its descendants are added before the
    /// entry itself. Example: if path holds entry B of kind NJL.Z, which holds c, the result is c,
    /// then B.
    /// </summary>
    public ABI[] NHB(string path)
    {
            List<ABI> file_information_items = new List<ABI>();
	        ICollection<string> file_list = null;
	        
	        if (UFB.DB(path, ref file_list))
	        {
	            foreach (string file in file_list)
	            {
	                if (!string.IsNullOrEmpty(file))
	                {
	                    if (SCG.I(file, VZF.I(1048)))
	                    {
	                        if (SCG.I(file, VZF.I(172912)))
	                        {
            		            string file_www = RPK.AB(path, file);
	                       
                                ABI info_file = EK(file_www);
	                            if (info_file != null)
	                            {
	                                if (info_file.HB == NJL.Z)
	                                {
	                                    file_information_items.AddRange(NHB(file_www));
	                                }
	                                file_information_items.Add(info_file);
	                            }
	                        }
	                    }
	                }
	            }
	        }
	        
	        return file_information_items.ToArray();
	    }

	    /// <summary>
	    /// Same name filter, but keeps every entry EK finds, whatever its kind.
	    /// </summary>
	    public ABI[] LK(string path)
	    {
	        List<ABI> file_information_items = new List<ABI>();
	        ICollection<string> file_list = null;
	        
	        if (UFB.DB(path, ref file_list))
	        {
	            foreach (string file in file_list)
	            {
	                if (!string.IsNullOrEmpty(file) && SCG.I(file, VZF.I(1048)))
	                {
	                    if (SCG.I(file, VZF.I(172912)))
	                    {
		                    string file_www = RPK.AB(path, file);
	                       
                            ABI info_file = EK(file_www);
	                        if (info_file != null)
	                        {
	                            file_information_items.Add(info_file);
	                        }
	                    }
	                }
	            }
	        }
	        
	        return file_information_items.ToArray();
	    }

	    /// <summary>
	    /// True only when the kind reported for path is QYE.AB.
	    /// </summary>
	    public bool MK(string path)
	    {
	        QYE file_type = UFB.DB(path);
	        return file_type == QYE.AB;
	    }

        public AGK HB(YIL item, string path, Size size, ZALRELIN.Device.SyncCompletedHandler handler, object state)
        {
            return null;
        }

    	/// <summary>
    	/// Builds a KNF copy task over this instance with progress reporting and calls IB on it
    	/// before returning it.
    	/// </summary>
    	public AGK AK(string source, string destination, ZALRELIN.Device.SyncCompletedHandler handler, LBI progress, object state)
	    {
            KNF file_copy = new KNF(this, source, destination, progress, handler, state);
            bool copy_file = file_copy.IB();
            return file_copy;
        }

        public NYF PS
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply another target; by default it is resolved from
        /// owner.VC.I on each access.
        /// </summary>
        public virtual OYE UFB
        {
            get
            {
                return owner.VC.I;
            }
        }

        public ZAI LB
        {
            get
            {
                return pathHelper;
            }
        }

        /// <summary>
        /// Joins paths with RPK.AB and reports '/' as the separator.
        /// </summary>
        private class PathHelper : ZAI
        {
            public string I(string first, string second)
            {
                return RPK.AB(first, second);
            }

            public char Z
            {
                get
                {
                    return '/';
                }
            }
        }
    }
}
