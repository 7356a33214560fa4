/*
 * A JavaScriptSerializer converter that turns each JSON object deserialized as the plain object
 * type into a JsonObject, so callers can read its fields through dynamic member access;
 * serialization is not supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Web.Script.Serialization;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    /// <summary>
    /// Helper class for JSON serialization, which converts Json elements into a dynamic object
    /// which can be traversed with . properties
    /// </summary>
    public class JsonConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // Requests for any other target type yield null instead of a populated instance.
            if (type == typeof(object))
            {
                return new JsonObject(dictionary);
            }

            return null;
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                // Registering only object means the serializer consults this converter just for
                // untyped targets.
                return new ReadOnlyCollection<Type>(new List<Type>(new[] { typeof(object) }));
            }
        }
    }
}
