namespace WelviMex.Common
{
    /// <summary>
    /// Class <c>MruListItem</c> saves an item of the MRU-List.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class MruListItem
    {
        #region constructors / destructor
        /// <summary>
        /// Constructor for a MruListItem.
        /// </summary>
        /// <param name="parentContainer">Parent MruList.</param>
        /// <param name="fullPathName">Full path filename.</param>
        public MruListItem(MruList parentContainer, string fullPathName)
        {
            // Binary serialization writes every field, including this parent link; data-contract
            // serialization writes only the fields marked DataMember, which leaves out the parent.
            this.MyParentContainer = parentContainer;
            this.fullPathName = fullPathName;
        }

        /// <summary>
        /// Constructor used de-serialization.
        /// </summary>
        public MruListItem()
        {
            // The data-contract serializer does not run constructors, so after such a load
            // MyParentContainer is null until the owning list sets it.
            this.MyParentContainer = null;
            this.fullPathName = "";
        }
        #endregion constructors / destructor

        #region public properties
        /// <summary>
        /// Gets or sets <c>MyParentContainer</c>, the containing <c>MruList</c>.
        /// </summary>
        public MruList MyParentContainer
        {
            get { return this.myParentContainer; }
            set { this.myParentContainer = value; }
        }

        /// <summary>
        /// Gets or sets <c>FullPathName</c>, the full path filename.
        /// </summary>
        public string FullPathName
        {
            get { return this.fullPathName; }
            set { this.fullPathName = value; }
        }

        /// <summary>
        /// Gets or sets <c>Description</c>, a descriptional text.
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        /// <summary>
        /// Gets or sets <c>TimeSave</c>, the time the item was saved last.
        /// </summary>
        public System.DateTime TimeSave
        {
            // DateTime.MinValue means the item has never been saved from this list.
            get { return this.timeSave; }
            set { this.timeSave = value; }
        }

        /// <summary>
        /// Gets or sets <c>TimeUsage</c>, the time the item was loaded or saved last.
        /// </summary>
        public System.DateTime TimeUsage
        {
            // DateTime.MinValue means the item has never been loaded or saved.
            get { return this.timeUsage; }
            set { this.timeUsage = value; }
        }
        #endregion public metods

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>The fullpath filename as string.</returns>
        public override string ToString()
        {
            // An item made with the parameterless constructor yields an empty string here.
            return this.FullPathName;
        }

        #region members
        /// <summary>The containing <c>MruList</c>.</summary>
        private MruList myParentContainer;

        /// <summary>The full path filename.</summary>
        [System.Runtime.Serialization.DataMember()]
        private string fullPathName = "";

        /// <summary>A descriptional text.</summary>
        [System.Runtime.Serialization.DataMember()]
        private string description = "";

        /// <summary>The time the item was saved last.</summary>
        [System.Runtime.Serialization.DataMember()]
        private System.DateTime timeSave = System.DateTime.MinValue;

        /// <summary>The time the item was <c>UpdateTimestamp</c>ed last.</summary>
        [System.Runtime.Serialization.DataMember()]
        private System.DateTime timeUsage = System.DateTime.MinValue;
        #endregion members
    }
}
