/*
 * Serializes a DateTime for JavaScriptSerializer as an object with one "Date" key in invariant
 * "yyyy-MM-dd HH:mm:ss" form, and parses it back. Fractional seconds and DateTimeKind are not
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace Synoro.Products.Common.Util
{
    public class DateTimeConverter : JavaScriptConverter
    {
        #region Methods

        /// <summary>
        /// A missing "Date" key throws KeyNotFoundException, and text in another format makes
        /// ParseExact throw.
        /// </summary>
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            return DateTime.ParseExact(dictionary["Date"] as string, mDateFormat, DateTimeFormatInfo.InvariantInfo);
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var date = (DateTime)obj;

            var result = new Dictionary<string, object>
            {
                { "Date", date.ToString(mDateFormat, DateTimeFormatInfo.InvariantInfo) }
            };
            return result;
        }

        private const string mDateFormat = "yyyy-MM-dd HH:mm:ss";

        public override IEnumerable<Type> SupportedTypes
        {
            get { return new[] { typeof(DateTime) }; }
        }

        #endregion Methods
    }
}
