namespace Synoro.Products.Common.Util
{
    using System.IO;

    /// <summary>
    /// This clas represent a small abstraction layer for import files.
    /// Each importable product must declare its own datafile in which it -realizes the
    /// abstract methods and implements a DataFileImporter class.
    /// 
    /// It can be thought of specializing DataFile for a input medium: XML, SQL, CSV, HTTP, etc.
    /// </summary>
    public abstract class AbstractDataFile
    {
        /// <summary>
        /// Opens from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>true: if the datafile could be read.</returns>
        public abstract bool OpenFromStream(Stream stream);

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// True: if the datafile is a valid data file type.
        /// </returns>
        public abstract bool IsValid();

        /// <summary>
        /// Interpret the given data or process it or whatsoever.
        /// </summary>
        public virtual void ProcessData()
        {
            // nothing to do here.
        }
    }
}
