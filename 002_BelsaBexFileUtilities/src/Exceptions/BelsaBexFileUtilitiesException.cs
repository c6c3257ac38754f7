/*
 * Abstract base for the library's exceptions, so catching it handles decode, encode, invalid-file
 * and signature failures alike.
 */
using System;

namespace BelsaBex.FileUtilities.Exceptions
{
    public abstract class BelsaBexFileUtilitiesException : Exception
    {
        protected BelsaBexFileUtilitiesException()
        {
        }

        protected BelsaBexFileUtilitiesException(string message) : base(message)
        {
        }

        protected BelsaBexFileUtilitiesException(string message, Exception e) : base(message, e)
        {
        }
    }
}
