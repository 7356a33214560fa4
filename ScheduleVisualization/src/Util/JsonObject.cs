/*
 * Wraps a deserialized JSON dictionary as a dynamic object whose member reads look up keys,
 * wrapping nested objects and copying arrays into lists on each access.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    /// <summary>
    /// Helper class for JSON serialization
    /// </summary>
    public class JsonObject : DynamicObject
    {
        private IDictionary<string, object> Dictionary { get; set; }

        public JsonObject(IDictionary<string, object> dictionary)
        {
            this.Dictionary = dictionary;
        }

        /// <summary>
        /// A name with no matching key returns false, which makes a dynamic read of it fail at run
        /// time rather than yield null.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (!this.Dictionary.ContainsKey(binder.Name))
            {
                result = null;
                return false;
            }

            result = this.Dictionary[binder.Name];

            // Wrapping happens on every read, so two reads of the same nested member return
            // different JsonObject instances over the same dictionary.
            if (result is IDictionary<string, object>)
            {
                result = new JsonObject(result as IDictionary<string, object>);
            }
            else if (result is ArrayList && (result as ArrayList) is IDictionary<string, object>)
            {
                result = new List<JsonObject>((result as ArrayList).ToArray().Select(x => new JsonObject(x as IDictionary<string, object>)));
            }
            else if (result is ArrayList)
            {
                result = new List<object>((result as ArrayList).ToArray());
            }

            return this.Dictionary.ContainsKey(binder.Name);
        }
    }
}
