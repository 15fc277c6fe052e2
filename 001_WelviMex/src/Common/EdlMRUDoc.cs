using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using WelviMex.Common;
using WelviMex.Basic;
using System.Xml.Serialization;

namespace WelviMex.Common
{
    /// <summary>
    /// Class <c>EdlMRUDoc</c> 
    /// </summary>
    [Serializable()]
    public abstract class EdlMRUDoc : EdlDocument
    {
        /// <summary>
        /// Gets or sets the <c>MruList</c> this document is part of.
        /// </summary>
        /// <value>The document the document of the MRU-list.</value>
        public abstract MruList DocMruList
        {
            get;
            set;
        }

        /// <summary>
        /// Stores the document to a .Net file stream with the file name
        /// and inserts or updates this file name in the <c>MruList</c> <c>DocMruList</c>
        /// as <c>MruListItem</c> with actual Saved timestamp.
        /// </summary>
        /// <param name="fileName">The .Net file name.</param>
        /// <returns>true, if the storing was successfull.</returns>
        public override bool Save(string fileName)
        {
            // The MRU list is touched only after a successful save, so a failed save leaves it as
            // it was.
            bool returnValue = base.Save(fileName);

            if (returnValue)
            {
                this.DocMruList.AddOrUpdateMruItem(fileName, this.Description, true, false);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads e.g. a .cico file from a <c>FileStream</c> and constructs a new
        /// <c>EdlMRUDoc</c>.
        /// </summary>
        /// <param name="fileName">The .Net file name.</param>
        /// <returns>The new <c>EdlMRUDoc</c> if successfull or null otherwise.</returns>
        public new static EdlMRUDoc Load(string fileName)
        {
            // Gives null both when loading fails and when the file holds an EdlDocument that is
            // not an EdlMRUDoc; in either case the list is left unchanged.
            EdlMRUDoc returnValue = EdlDocument.Load(fileName) as EdlMRUDoc;

            if (returnValue != null)
            {
                returnValue.DocMruList.AddOrUpdateMruItem(fileName, returnValue.Description, false, false);
            }

            return returnValue;
        }

        /// <summary>
        /// Update the TimeUsage of this Document's MruListItem .
        /// </summary>
        public void UpdateMRUTimeUsage()
        {
            // For an unnamed document FileName is the localized new-name text, and that text is
            // what gets passed here as the path.
            this.DocMruList.AddOrUpdateMruItem(this.FileName, this.Description, false, true);
        }
    }
}
