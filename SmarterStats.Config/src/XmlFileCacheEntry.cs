/*
 * Keeps one XML file loaded into a DataSet, checked against a schema that is always read from
 * embedded resources. Load rereads the data only when ChangedOnDisk is set. A FileSystemWatcher
 * sets that flag when the file is written, and when no watcher exists Load compares the file's
 * last write time itself. Save writes the DataSet back while the watcher is paused, so its own
 * write is not taken for an outside change. Entries loaded from a resource are read once and are
 * never saved. Close releases the watcher.
 */
using System;
using System.Data;
using SmarterStats.Config.Resources;
using System.IO;

namespace SmarterStats.Config
{
    public class XmlFileCacheEntry
    {
        public DateTime LastHit = DateTime.Now;
        public DateTime LastFileChange = DateTime.MinValue;
        public DataSet ds = null;
        public string XmlFilename = string.Empty;
        public string XsdFilename = string.Empty;
        public bool LoadXMLFromResource = false;
        /// <summary>
        /// Starts true so that the constructor's Load reads the file.
        /// </summary>
        public bool ChangedOnDisk = true;
        public int CacheSize = 0;
        protected FileSystemWatcher fsw = null;
        /// <summary>
        /// Literal strings are interned, so every instance locks this same object, and Load and
        /// Save calls on different entries run one at a time.
        /// </summary>
        protected object Locker = "XmlFileCacheEntry.Locker";


        /// <summary>
        /// Resource-backed XML keeps only its file name. The XSD is always reduced to its file name
        /// because it is read from resources.
        /// </summary>
        public XmlFileCacheEntry(string XmlFilenameIn, string XsdFilenameIn, bool WatchFile, bool LoadXMLFromResourceIn)
        {
            LoadXMLFromResource = LoadXMLFromResourceIn;
            if (LoadXMLFromResource)
            {
                this.XmlFilename = Path.GetFileName(XmlFilenameIn);
            }
            else
            {
                this.XmlFilename = XmlFilenameIn;
            }
            this.XsdFilename = Path.GetFileName(XsdFilenameIn);
            Load();
            // If the watcher cannot be created, for example because the directory is invalid, fsw
            // stays null and Load falls back to comparing write times.
            try
            {
                if (WatchFile && !LoadXMLFromResource)
                {
                    fsw = new FileSystemWatcher(Path.GetDirectoryName(this.XmlFilename), Path.GetFileName(this.XmlFilename));

                    fsw.NotifyFilter =
                        NotifyFilters.LastWrite;
                    fsw.IncludeSubdirectories = false;
                    fsw.Changed += new FileSystemEventHandler(fsw_Changed);
                    fsw.EnableRaisingEvents = true;
                }
            }
            catch
            {
                if (fsw != null) fsw.Dispose();
                fsw = null;
            }

        }


        public void Close()
        {
            if (fsw != null)
            {
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
                fsw = null;
            }
        }

        public void Load()
        {
            LastHit = DateTime.Now;
            lock (Locker)
            {
                //make a double check for cleared cache
                if (!ChangedOnDisk && fsw == null && !LoadXMLFromResource)
                {
                    if (File.Exists(this.XmlFilename))
                    {
                        DateTime currentWriteTime = File.GetLastWriteTimeUtc(this.XmlFilename);
                        if (currentWriteTime > LastFileChange)
                        {
                            ChangedOnDisk = true;
                        }
                    }
                }

                if (ChangedOnDisk)
                {
                    // Make a new dataset
                    if (ds != null)
                    {
                        ds.Dispose();
                        ds = null;
                    }

                    ds = new DataSet();

                    // Load the schema into the dataset
                    ds.ReadXmlSchema(ResourceStream.GetResourceStream(XsdFilename));

                    // Load the file into the schema
                    if (LoadXMLFromResource)
                    {
                        ds.ReadXml(ResourceStream.GetResourceStream(XmlFilename));
                        LastFileChange = DateTime.Now; //never expire this file since it doesn't change
                        // Resource data has no file length, so a fixed size is reported.
                        CacheSize = 10000;
                    }
                    else if (File.Exists(XmlFilename))
                    {
                        ds.ReadXml(XmlFilename);
                        LastFileChange = File.GetLastWriteTimeUtc(XmlFilename);
                        CacheSize = (int)((new FileInfo(XmlFilename)).Length);
                    }
                }
                // Cleared even when nothing was read, so the next reload waits for a watcher event
                // or a newer write time.
                ChangedOnDisk = false;
            }
        }
        public void Save()
        {
            LastHit = DateTime.Now;
            lock (Locker)
            {
                // Pausing the watcher keeps this save's own write from setting ChangedOnDisk.
                if (fsw != null) fsw.EnableRaisingEvents = false;

                if (ds != null)
                {
                    if (!LoadXMLFromResource)
                    {
                        if (File.Exists(XmlFilename))
                        {
                            //remove readonly attribute before saving
                            try
                            {
                                FileAttributes newAtts = File.GetAttributes(XmlFilename);
                                if ((newAtts & FileAttributes.ReadOnly) > 0)
                                {
                                    // Subtracting the flag clears the ReadOnly bit because it is
                                    // known to be set; any failure is ignored, and WriteXml may
                                    // then throw.
                                    newAtts -= (int)FileAttributes.ReadOnly;
                                    File.SetAttributes(XmlFilename, newAtts);
                                }
                            }
                            catch { } // in case it could not remove the readonly attr.
                        }
                        // AcceptChanges marks all rows unchanged before writing. IgnoreSchema
                        // writes only the data, since the schema comes from resources.
                        ds.AcceptChanges();
                        ds.WriteXml(XmlFilename, XmlWriteMode.IgnoreSchema);
                        // Recording the new write time stops the timestamp check from reloading
                        // this save as an outside change.
                        LastFileChange = File.GetLastWriteTimeUtc(XmlFilename);
                    }
                }

                if (fsw != null) fsw.EnableRaisingEvents = true;
                ChangedOnDisk = false;
            }
        }

        private void fsw_Changed(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread and only sets the flag; the reload happens on the next Load
            // call.
            ChangedOnDisk = true;
        }
    }
}
