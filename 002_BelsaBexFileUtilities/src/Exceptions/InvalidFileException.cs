/*
 * Reports a file that cannot be used; FilePath is set only by the message-and-path constructor and
 * stays null with the others, so handlers must allow for a null path.
 */
using System;

namespace BelsaBex.FileUtilities.Exceptions
{
    public class InvalidFileException : BelsaBexFileUtilitiesException
    {
        public InvalidFileException(string message) : base(message)
        {
        }

        public InvalidFileException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public InvalidFileException()
        {
        }

        public InvalidFileException(string message, string filePath) : base(message)
        {
            FilePath = filePath;
        }
        public string FilePath { get; }
    }
}
