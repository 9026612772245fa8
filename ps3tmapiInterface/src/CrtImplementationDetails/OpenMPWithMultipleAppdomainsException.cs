/*
 * An exception type with a parameterless constructor and the protected constructor that
 * serialization uses to rebuild it from stored data.
 */
using System;
using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
