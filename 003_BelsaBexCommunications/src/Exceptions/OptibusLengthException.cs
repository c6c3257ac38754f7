/*
 * Reports a length mismatch, keeping the expected and actual lengths plus a private minimum used
 * only by IsBelowMinimumLength.
 */
namespace BelsaBex.Communications.Exceptions;

public class OptibusLengthException : BelsaBexCommunicationException
{
    public int ExpectedLength { get; }
    public int ActualLength { get; }
    
    private int MinimumLength { get; }

    /// <summary>
    /// Actual 3 against minimum 5 gives true; equal values give false.
    /// </summary>
    public bool IsBelowMinimumLength => ActualLength < MinimumLength;

    public OptibusLengthException(int expectedLength, int actualLength, int minimumLength)
    {
        ExpectedLength = expectedLength;
        ActualLength = actualLength;
        MinimumLength = minimumLength;
    }
}
