/*
 * Keeps one image container. It is loaded from the provider resource DAV.I(15494), with a copy
 * written to filePath, and when loading fails it is built through RPV.I while NeedsRebuild stays
 * true until a build succeeds. GetEntry, GetImagePath and GetImageIds read from the container and
 * load or build it on first need. CommitChanges checks it with RPV.I against formatIndentity,
 * rebuilds it if that check fails, and writes it back through the providers between lock_sys.JU
 * and lock_sys.AU. The done and use_pre_build fields together decide whether CreateContainer may
 * build again.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace A
{
    class XVV
    {
        private const string DBPath = "/iTunes_Control/iTunes/iTunesCDB";
        private const string TempDBFileName = "iTunesCDB";
        private string filePath;
        private string dirPath;
        private PPV container;
        private bool done;
        /// <summary>
        /// use_pre_build is true while the container must be built rather than loaded; done stops
        /// CreateContainer from building twice until a caller resets it.
        /// </summary>
        private bool use_pre_build;

        private JVL handle;
        private RVL providers;
        private LSV lock_sys;
        private POV formatIndentity;
        private PPV sharedContainer;

        public XVV(LSV lockSys, POV resource)
        {
            handle = lockSys.JU.ZW;
            providers = handle.I;
            lock_sys = lockSys;
            formatIndentity = resource;

            dirPath = Path.Combine(BIV.I, Path.Combine(handle.I, DAV.I(15659)));
            filePath = Path.Combine(dirPath, DAV.I(15670));

            if (!LoadContainer(out sharedContainer))
            {
                use_pre_build = true;
                CreateContainer(out sharedContainer);
            }
        }

        /// <summary>
        /// Builds only when done is false and use_pre_build is true, and it sets done first, so a
        /// second call without resetting done yields a null container. The result is !NeedsRebuild:
        /// true when the build produced a container, and when nothing is built it just reflects the
        /// current use_pre_build.
        /// </summary>
        private bool CreateContainer(out PPV container)
        {
            container = null;
            if (!done)
            {
                if (use_pre_build)
                {
                    done = true;
                    RPV.I(this.container);
                    container = RPV.I(formatIndentity, handle, DAV.I(15494));
                    use_pre_build = container == null;
                }
            }

            return !NeedsRebuild;
        }
        /// <summary>
        /// Returns true only when the provider has the resource, its bytes are copied to filePath,
        /// and DL parses the in-memory copy with result 0. A parse failure returns false with the
        /// new container still set, and any exception is logged and yields null.
        /// </summary>
        private bool LoadContainer(out PPV container)
        {
            try
            {
                if (providers.OL(DAV.I(15494)))
                {
                    using (Stream sourceStream = providers.QL(DAV.I(15494)))
                    {
                        // The MemoryStream is sized from sourceStream.Length, which needs a
                        // seekable stream whose length fits in an int.
                        using (MemoryStream destStream = new MemoryStream((int)sourceStream.Length))
                        {
                            QDN.I(sourceStream, destStream);
                            destStream.Position = 0;
                            using (Stream stream = File.Create(filePath))
                            {
                                QDN.I(destStream, stream);
                            }

                            container = RPV.I();
                            // GetBuffer may return an array longer than the data, so the real
                            // length is passed with it.
                            return (container.DL(destStream.GetBuffer(), (int)destStream.Length, SPV.Z, 1) == 0);
                        }
                    }
                }

                container = null;
            }
            catch (Exception ex)
            {
                container = null;
                JKN.I(ex);
            }

            return false;
        }
        public string GetImagePath(long imageId)
        {
            string path = string.Empty;
            BPV entry = GetEntry(imageId);
            if (entry.I != 0)
            {
                int pos = entry.jf.LastIndexOf(':');
                if (pos < 0)
                {
                    pos = entry.jf.LastIndexOf('/');
                }
                if (pos > 0)
                {
                    if (pos < entry.jf.Length - 1)
                    {
                        path = entry.jf.Substring(pos + 1);
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// Starts from an entry set up by GHV.I, which is returned unchanged when no container can
        /// be had or the lookup throws; such an exception is logged, not rethrown.
        /// </summary>
        public BPV GetEntry(long imageId)
        {
            BPV entry = default(BPV);
            GHV.I(ref entry);

            try
            {
                if (sharedContainer == null)
                {
                    if (!LoadContainer(out sharedContainer))
                    {
                        use_pre_build = true;
                        done = false;
                        CreateContainer(out sharedContainer);
                    }
                }

                if (sharedContainer != null)
                {
                    entry = RPV.acd(sharedContainer, imageId);
                }
            }
            catch (Exception ex)
            {
                JKN.I(DAV.I(15559), ex);
            }

            return entry;
        }
        /// <summary>
        /// Loads or builds the container the same way as GetEntry, but without a try block, so
        /// exceptions reach the caller. An empty list means either no container or no ids.
        /// </summary>
        public List<long> GetImageIds(long dbID)
        {
            List<long> ids = new List<long>();

            int count = 0;
            if (sharedContainer == null)
            {
                if (!LoadContainer(out sharedContainer))
                {
                    use_pre_build = true;
                    done = false;
                    CreateContainer(out sharedContainer);
                }
            }

            if (sharedContainer != null)
            {
                long[] id_list = null;
                RPV.I(dbID, sharedContainer, out id_list, out count);
                if (count > 0 && id_list != null)
                {
                    ids.AddRange(id_list);
                }
            }

            return ids;
        }
        /// <summary>
        /// AU sits in the finally block, so it is reached even after an exception is logged.
        /// </summary>
        public void CommitChanges()
        {
            lock_sys.JU();

            try
            {
                if (sharedContainer == null)
                {
                    if (!LoadContainer(out sharedContainer))
                    {
                        use_pre_build = true;
                        done = false;
                        CreateContainer(out sharedContainer);
                    }
                }

                if (sharedContainer != null)
                {
                    // When this check fails, the current container is handed to RPV.I and a fresh
                    // one is built; the check is repeated on the new container only if the build
                    // succeeded.
                    if (!RPV.I(sharedContainer, formatIndentity))
                    {
                        RPV.I(sharedContainer);
                        sharedContainer = null;
                        use_pre_build = true;
                        done = false;
                        if (CreateContainer(out sharedContainer))
                        {
                            RPV.I(sharedContainer, formatIndentity);
                        }
                    }

                    using (Stream sourceStream = providers.BL(DAV.I(15494)))
                    {
                        RPV.I(sharedContainer, handle.I.Z, handle.I, sourceStream);
                    }

                    // The container written last replaces the earlier one, which is handed to
                    // RPV.I first when it is a different container.
                    if (container != sharedContainer)
                    {
                        RPV.I(container);
                    }
                    container = sharedContainer;
                }
            }
            catch (Exception ex)
            {
                JKN.I(DAV.I(15610), ex);
            }
            finally
            {
                lock_sys.AU();
            }
        }

        /// <summary>
        /// True while the container has to come from a build rather than from the provider resource
        /// and no build has produced one yet.
        /// </summary>
        public bool NeedsRebuild
        {
            get
            {
                return use_pre_build;
            }
        }
    }
}
