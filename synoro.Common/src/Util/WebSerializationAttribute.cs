/*
 * Internal attribute carrying an ElementName, allowed once per target and not inherited.
 */
using System;

namespace Synoro.Products.Common.Util
{
    
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    class WebSerializationAttribute : Attribute
    {
        public string ElementName { get; set; }
    }
    
}
