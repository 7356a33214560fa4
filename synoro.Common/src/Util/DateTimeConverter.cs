using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// This class is used to serialize C# DateTime objects 
    /// (which can be saved on the disk but not sent over the web) with the specified format
    /// that was numberd mDateFormat.
    /// </summary>
    public class DateTimeConverter : JavaScriptConverter
    {
        /// <summary>
        /// The m date format
        /// </summary>
        private const string mDateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// When overridden in a derived class, builds a custom object using the provided dictionary for initialization.
        /// </summary>
        /// <param name="dictionary">An <see cref="T:System.Collections.Generic.IDictionary`2" /> object that represents an object to its serialized form (the object is represented in key/value pairs).</param>
        /// <param name="type">The type of object that the data in the dictionary represents.</param>
        /// <param name="serializer">An object that is used for serialization.</param>
        /// <returns>
        /// The deserialized object.
        /// </returns>
        public override object Deserialize(
            IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            // The date is read from a "Date" entry in the fixed format with the invariant culture,
            // so it must match what Serialize writes; a missing entry or other format throws.
            return DateTime.ParseExact(dictionary["Date"] as string, mDateFormat,
                DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// When overridden in a derived class, builds a dictionary of name/value pairs.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="serializer">The object that is responsible for the serialization.</param>
        /// <returns>
        /// An object that contains key/value pairs that represent the object’s data.
        /// </returns>
        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            // Only DateTime values are expected, as declared in SupportedTypes; any other object
            // throws on this cast.
            DateTime dt = (DateTime)obj;
            var result = new Dictionary<string, object>();
            // The format carries no time zone or fractional seconds, so kind and sub-second
            // precision are lost on a round trip. It uses the invariant culture, as parsing does.
            result["Date"] = dt.ToString(mDateFormat, DateTimeFormatInfo.InvariantInfo);
            return result;
        }

        /// <summary>
        /// When overridden in a derived class, gets an enumerable collection of supported types.
        /// </summary>
        /// <returns>
        /// An enumerable object that contains the supported types for deserialization.
        /// </returns>
        public override IEnumerable<Type> SupportedTypes
        {
            // The converter only applies to DateTime values.
            get { return new Type[] { typeof(DateTime) }; }
        }
    }
}
