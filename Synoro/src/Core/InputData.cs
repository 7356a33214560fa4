using System;
using Synoro.Core.Internal;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Synoro.Core
{
    /// <summary>
    /// BinaryFormatter needs [Serializable] on every concrete subclass and on all objects they
    /// reference. Otherwise Serialize returns false.
    /// </summary>
    [Serializable]
    public abstract class InputData : ManagedInputData
    {
        public virtual void HandleChange(ChangeObject co)
        {
            
        }

        /// <summary>
        /// The native side delivers untyped change objects; the cast requires them to derive from
        /// ChangeObject.
        /// </summary>
        public sealed override void HandleChangeInternal(ManagedChangeObject co)
        {
            HandleChange((ChangeObject)co);
        }

        /// <summary>
        /// Default serializing which simple uses binary formatter, i.e. dotnet serializing. 
        /// Override this if you want a more performant serializer. 
        /// </summary>
        public override bool Serialize(Stream stream)
        {
            // All exceptions, including ones thrown by the stream, are collapsed into a false
            // result. The stream may already hold part of the data.
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
