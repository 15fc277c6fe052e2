/*
 * Keeps a most-recently-used list of file entries, capped at a maximum count and stored with
 * DataContractSerializer in a file under the user's roaming application data folder. Load returns
 * either the stored list or a new empty one, and records the file name that Save later writes to.
 * AddOrUpdateMruItem places new paths at the front and trims the tail. Save first sorts entries,
 * newest first, by the later of their save and usage times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using WelviMex.Basic.Properties;

namespace WelviMex.Common
{
    [Serializable]
    [DataContract]
    public class MruList
    {
        #region Construction

        public MruList()
        {
            elements = new List<MruListItem>();
        }

        private MruList(int nMaxItemsDefault, string fileName)
        {
            this.fileName = fileName;
            nMaxItems = nMaxItemsDefault;
            elements = new List<MruListItem>();
        }

        ~MruList()
        {
        }
        #endregion


        #region Fields
        private string fileName;

        [DataMember]
        int nMaxItems;

        [DataMember]
        List<MruListItem> elements;

        int nIndexMRU;
        #endregion

        #region Properties

        public int MaxItems
        {
            get { return nMaxItems; }
            set
            {
                nMaxItems = value;
                // Every index from the new maximum upward is dropped; with 5 items and a maximum
                // of 3, index 3 is removed twice, leaving 3 items.
                int i = nMaxItems;
                while (i < Elements.Count)
                {
                    Elements.RemoveAt(i);
                }

            }
        }


        public List<MruListItem> Elements
        {
            get { return elements; }
        }


        public int IndexMRU
        {
            get
            {
                return nIndexMRU;
            }
        }

        #endregion



        public int GetIndexOfItem(string fullPathName)
        {
            int i = -1;
            // Both sides are compared as full paths ignoring case, so relative and differently
            // cased names for one file match; the last match wins, or -1 if none.
            fullPathName = Path.GetFullPath(fullPathName);
            for (int n = 0; n < this.Elements.Count; n++)
            {
                if (String.Equals(Elements[n].FullPathName, fullPathName, StringComparison.OrdinalIgnoreCase))
                    i = n;
            }
            return i;
        }

        public int AddOrUpdateMruItem(string fullPathName, string description, bool setSaveTime, bool setPrintTime)
        {
            int i = GetIndexOfItem(fullPathName);
            // An existing entry keeps its position; only its description and timestamps change.
            if (i < 0)
            {
                Elements.Insert(0, new MruListItem(this, Path.GetFullPath(fullPathName)));
                i = 0;
                // Trimming from the end drops the entries furthest from the front; a new list
                // built by Load starts with the given default maximum.
                while (Elements.Count > nMaxItems)
                    Elements.RemoveAt(Elements.Count - 1);
            }
            Elements[i].Description = description;
            if (setSaveTime) Elements[i].TimeSave = DateTime.Now;
            if (setPrintTime) Elements[i].TimeUsage = DateTime.Now;
            return i;
        }


        public void SortMRUList()
        {
            // The minus sign makes the order descending: an item saved at tick 100 and used at 300
            // (key 300) comes before one with 200 and 250 (key 250).
            elements.Sort((x, y) => -Math.Max(x.TimeSave.Ticks, x.TimeUsage.Ticks).CompareTo(Math.Max(y.TimeSave.Ticks, y.TimeUsage.Ticks)));
        }

        public void ClearOrphaned()
        {
            // i advances only when nothing was removed, because RemoveAt shifts the next entry
            // into position i.
            for (int i = 0; i < Elements.Count; )
            {
                if (!File.Exists(Elements[i].FullPathName))
                {
                    Elements.RemoveAt(i);
                }
                else
                    i++;
            }
        }

        public void Save()
        {
            SortMRUList();

            WelviMex.Basic.HeMe.EnsureFolderInFileNamePath(fileName);
            // FileMode.Create replaces any existing content, so the file holds only the current
            // list.
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                DataContractSerializer ser = new DataContractSerializer(this.GetType());
                ser.WriteObject(stream, this);
                stream.Close();
            }
        }

        public static MruList Load(string pathInUserRoaming, int nMaxItemsDefault)
        {
            string fileName;
            var userRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(userRoaming))
            {
                WelviMex.Basic.HeMe.EnsureDirectory(userRoaming);
            }
            // The folder is checked again because creating it may fail; the list then falls back
            // to a temporary file.
            if (!Directory.Exists(userRoaming))
            {
                WelviMex.Basic.HeMe.ExceptionMessageBox(new Exception(Resources.Error_AppDataFolderNotValid));
                fileName = Path.GetTempFileName();
            }
            else
            {
                fileName = Path.Combine(userRoaming, pathInUserRoaming);
            }
            MruList mruList = null;

            // A missing or zero-length file, such as a fresh temporary file, skips reading and
            // yields a new list.
            if (File.Exists(fileName) && new FileInfo(fileName).Length > 0)
            {
                try
                {
                    using (FileStream stream = new FileStream(fileName, FileMode.Open))
                    {

                        DataContractSerializer ser = new DataContractSerializer(typeof(MruList));
                        mruList = ser.ReadObject(stream) as MruList;

                    }
                    // The file name is not a data member, so it is restored here; paths are
                    // normalized so later lookups compare like with like.
                    mruList.fileName = fileName;
                    if (mruList.Elements != null)
                    {
                        foreach (MruListItem item in mruList.Elements)
                        {
                            item.MyParentContainer = mruList;
                            item.FullPathName = Path.GetFullPath(item.FullPathName);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any read failure is reported and replaced by a new empty list with the
                    // default maximum.
                    WelviMex.Basic.HeMe.ExceptionMessageBox(ex, Resources.Error_reading_MRU_File, Resources.Error_colymp_Error);
                    mruList = null;

                }
            }
            if (mruList == null)
                mruList = new MruList(nMaxItemsDefault, fileName);
            return mruList;
        }
    }
}
