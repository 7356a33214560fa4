/*
 * Abstract base for row data tied to a table name, with validation left to subclasses and both key
 * methods returning empty strings by default.
 */
using System.Web.Script.Serialization;

namespace Synoro.Products.Common.Util
{
    public abstract class UIData
    {
        /// <summary>
        /// ScriptIgnore keeps Row out of JavaScriptSerializer output.
        /// </summary>
        [ScriptIgnore]
        public virtual int Row
        {
            get;
            set;
        }

        [ScriptIgnore]
        public string TableName
        {
            get;
            set;
        }

        public abstract bool IsValid(out string errorMessage, out int column);

        public virtual string GetUniqueKey()
        {
            return "";
        }

        public virtual string GetUniqueIdentifier()
        {
            return "";
        }
    }
}
