using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using WelviMex.Basic;
using System.Reflection;
using System.Xml.Serialization;

namespace WelviMex.Common
{
    /// <summary>Uebernahme von BackLight.LImage</summary>
    [Serializable()]
    public abstract class EdlDocument : INPCBase
    {
        #region static methods for handle: CurrentDomain_AssemblyResolve
        protected static string GetAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Private EventHandler for <c>AppDomain.CurrentDomain.AssemblyResolve</c>.
        /// </summary>
        /// <param name="sender">Event originator.</param>
        /// <param name="args">Event originator arguments.</param>
        /// <returns><c>Assemly</c>.</returns>
        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            Assembly thisAssembly = null;
            string shortName = args.Name.Split(',')[0];
            // The first loaded assembly with that short name wins; if none matches, null is
            // returned and the load fails as it would without this handler.
            foreach (Assembly A in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (shortName == A.FullName.Split(',')[0])
                {
                    thisAssembly = A;
                    break;
                }
            }
            return thisAssembly;
        }

        /// <summary>
        /// Binds only the types a document is made of while it is loaded: this program's and the
        /// Vector library's classes, primitives, strings, dates and the generic collections of
        /// these. Any other type in a file stops the load.
        /// </summary>
        private sealed class DocumentBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Returns null for a type that cannot be found; both that case and a refused type
                // throw with the type name, which Load catches and shows.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsDocumentType(type))
                    throw new SerializationException(String.Format(WelviMex.Basic.Properties.Resources.Error_Unable_to_load_file_0, typeName));
                return type;
            }

            private static bool IsDocumentType(Type type)
            {
                // Arrays, pointers and by-ref types are judged by their element type, so int[]
                // passes and an array of a foreign type does not.
                if (type.HasElementType)
                    return IsDocumentType(type.GetElementType());
                // The generic definition and every argument must pass: List<string> is accepted,
                // Dictionary<string, T> only if T passes too.
                if (type.IsConstructedGenericType)
                    return IsDocumentType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsDocumentType);
                // From the core library only primitives, string, DateTime, Decimal and
                // System.Collections.Generic types are accepted; any other core type stops the
                // load.
                return type.Assembly == typeof(EdlDocument).Assembly || type.Assembly == typeof(MathNet.Numerics.LinearAlgebra.Vector).Assembly
                    || type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(Decimal)
                    || (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic");
            }
        }
        #endregion

        /// <summary>Description of the document.</summary>
        private string description = null;

        /// <summary>Description of the document.</summary>
        public string Description
        {
            get { return this.description; }
            set { this.changeProperty<string>(ref this.description, value); }
        }

        /// <summary>Covers the real name or new name.</summary>
        private string fileName = null;

        /// <summary>Covers the real name or new name.</summary>
        public string FileName
        {
            set { this.changeProperty<string>(ref this.fileName, value); }
            get
            {
                // Without a name this returns the localized new-name text, so test HasName rather
                // than FileName against null.
                string returnValue = null;

                if (this.HasName)
                {
                    returnValue = this.fileName;
                }
                else
                {
                    returnValue = WelviMex.Basic.Properties.Resources.NewName;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Determins, whether this <c>EdlDocument</c> will be opened
        /// from or saved to a <c>Stream</c>.
        /// The <c>IsNew</c> property means the Layout is not stored
        /// in a .Net <c>Stream</c>.
        /// </summary>
        /// <returns>True, if not associated to a .Net stream.</returns>
        public bool HasName
        {
            get
            {
                // An empty string counts as no name, the same as null.
                return !String.IsNullOrEmpty(this.fileName);
            }
        }

        /// <summary>Underlaying saved state.</summary>
        private bool isNew = true;

        /// <summary>
        /// Determins, whether this <c>EdlDocument</c> was created new
        /// or opened or save-asd.
        /// IsNew == false means the layout was stored
        /// in a .Net <c>Stream</c> - documentFilename== null
        /// otherwise after convert import, and Clone, this layout was
        /// maybe not stored.
        /// </summary>
        public bool IsNew
        {
            // Kept apart from the name; Save and Load set it to false, and nothing here sets it
            // back to true.
            set { this.isNew = value; }
            get { return this.isNew; }
        }

        /// <summary>Covers the timestamp of the last file access UTC; it belongs to the file, not to its content.</summary>
        [NonSerialized]
        private DateTime lastSaveTime;

        /// <summary>Covers the licensing info on creation time.</summary>
        private LicInfo licInfoCreate = null;

        /// <summary>Covers the licensing info on creation time.</summary>
        public LicInfo LicInfoCreate
        {
            get { return this.licInfoCreate; }
            private set { this.licInfoCreate = value; }
        }

        /// <summary>Covers the licensing info on last saving time.</summary>
        private LicInfo licInfoSave = null;

        /// <summary>Covers the licensing info on last saving time.</summary>
        public LicInfo LicInfoSave
        {
            get { return this.licInfoSave; }
            private set { this.licInfoSave = value; }
        }

        /// <summary>Gets or sets the current licensing info.</summary>
        private static LicInfo currentLicInfo = null;


        /// <summary>Gets or sets the current licensing info.</summary>
        public static LicInfo CurrentLicInfo
        {
            set
            {
                currentLicInfo = value;
            }
            get
            {
                return currentLicInfo;
            }
        }

        /// <summary>Covers the assembly version on creation time.</summary>
        private string versionOfAppCreate = "";

        /// <summary>Covers the assembly version on creation time.</summary>
        public string VersionOfAppCreate
        {
            get { return this.versionOfAppCreate; }
            protected set { this.versionOfAppCreate = value; }
        }

        /// <summary>Covers the assembly version on last saving time.</summary>
        private string versionOfAppSave = "";

        /// <summary>Covers the assembly version on last saving time.</summary>
        public string VersionOfAppSave
        {
            get { return this.versionOfAppSave; }
            protected set { this.versionOfAppSave = value; }
        }

        /// <summary>
        /// Updates the saved timestamp to time of file last write UTC.
        /// </summary>
        public void UpdateTimestamp()
        {
            try
            {
                // A path that makes the call throw falls back to the current time, so
                // HasChangedOutside then reports a change only for writes after now.
                this.lastSaveTime = File.GetLastWriteTimeUtc(this.fileName);
            }
            catch (Exception)
            {
                this.lastSaveTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Determins wether file was modified outsode this app
        /// - compares the timestamps.
        /// </summary>
        /// <returns>true, if file was changed outside.</returns>
        public bool HasChangedOutside
        {
            get
            {
                bool returnValue = false;

                try
                {
                    if (!this.IsNew)
                    {
                        // Only a strictly later write time counts; equal times, any exception, and
                        // a document still marked new all give false.
                        returnValue = DateTime.Compare(File.GetLastWriteTimeUtc(this.fileName), this.lastSaveTime) > 0;
                    }
                }
                catch (Exception)
                {
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Constructor for a EdlDocument ;-).
        /// </summary>
        public EdlDocument()
        {
            // The binary formatter does not run this constructor, so a loaded document keeps the
            // creation version stored in its file.
            this.VersionOfAppCreate = GetAssemblyVersion();
            // The handler is static: it is attached once however many documents are created.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Stores this document to a .Net file stream.
        /// </summary>
        /// <param name="fileName">The .Net file name.</param>
        /// <returns>true, if the store was successfull :-).</returns>
        public virtual bool Save(string fileName)
        {
            bool returnValue = true;
            FileStream fileStream = null;

            try
            {
                // FileMode.Create empties an existing file before anything is written to it.
                fileStream = new FileStream(fileName, FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                // Without a current licence both licence fields keep their values; the creation
                // licence is set on the first save that has one and never replaced.
                if (CurrentLicInfo != null)
                {
                    this.LicInfoSave = CurrentLicInfo.DeepObjectCopy() as LicInfo;

                    if (this.LicInfoCreate == null)
                    {
                        this.LicInfoCreate = CurrentLicInfo.DeepObjectCopy() as LicInfo;
                    }
                }

                this.VersionOfAppSave = GetAssemblyVersion();
                // Name and saved state are set before serializing, so the file holds what the
                // document holds afterwards, and the timestamp is taken once the data is written.
                this.FileName = fileName;
                this.IsNew = false;
                formatter.Serialize(fileStream, this);
                fileStream.Flush();
                this.UpdateTimestamp();
            }
            catch (Exception exc)
            {
                // No exception leaves Save: the user gets a message and the caller gets false,
                // while FileName and IsNew keep the values set above.
                exc.ExceptionMessageBox(WelviMex.Basic.Properties.Resources.Error_Unable_to_write_to_file, WelviMex.Basic.Properties.Resources.Error_colymp_Error);
                returnValue = false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Determins wether the file has changed since last save.
        /// </summary>
        /// <returns>true , if the content of file is not almost identical to document's content.</returns>
        public bool IsChanged()
        {
            // A document with no name, or whose file no longer exists, always counts as changed.
            if (!this.HasName || !File.Exists(this.FileName))
            {
                return true;
            }

            bool returnValue = true;

            try
            {
                // The whole file is compared with a fresh serialization; lastSaveTime is not
                // serialized, so the file timestamp never makes the bytes differ.
                byte[] fileBytes = File.ReadAllBytes(this.FileName);
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, this);
                byte[] myBytes = stream.ToArray();
                // Any exception while reading or serializing leaves the result true, so doubt
                // counts as a change.
                returnValue = !HeMe.ValueEqual(fileBytes, myBytes);
            }
            catch (Exception)
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Opens a new <c>EdlDocument</c> from .Net <c>Stream</c>.
        /// </summary>
        /// <param name="fileName">The .Net file name.</param>
        /// <returns>The new <c>EdlDocument</c>, if successfull or <c>null</c> otherwise.</returns>
        public static EdlDocument Load(string fileName)
        {
            EdlDocument returnValue = null;
            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(fileName, FileMode.Open);
                BinaryFormatter formatter = new BinaryFormatter();
                // Set before Deserialize, so every type named in the file passes through
                // DocumentBinder before it is created.
                formatter.Binder = new DocumentBinder();
                // A root object of another type gives null here and is reported like any other
                // load error.
                returnValue = formatter.Deserialize(fileStream) as EdlDocument;

                if (returnValue == null)
                {
                    throw new Exception(WelviMex.Basic.Properties.Resources.Error_Deserialize_null);
                }

                // Name and saved state come from the opened path, not from the file, and the
                // timestamp is taken only after both are set.
                returnValue.FileName = fileName;
                returnValue.IsNew = false;
                returnValue.UpdateTimestamp();
            }
            catch (Exception exc)
            {
                // On any failure the user gets a message and the caller gets null.
                exc.ExceptionMessageBox(String.Format(WelviMex.Basic.Properties.Resources.Error_Unable_to_load_file_0, fileName), WelviMex.Basic.Properties.Resources.Error_colymp_Error);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Clones this document (deep clone).
        /// </summary>
        /// <exception cref="System.Exception">The exception.</exception>
        /// <returns>New cloned document.</returns>
        public EdlDocument Clone()
        {
            // Gives null if the copy is not an EdlDocument.
            return this.DeepObjectCopy() as EdlDocument;
        }
    }
}
