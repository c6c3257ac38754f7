/*
 * Reports a reply whose command id differs from the expected one. Message is rebuilt on each read,
 * for example "Expected 4 but got 9".
 */
namespace BelsaBex.Communications.Exceptions;

public class OptibusIncorrectCommandException : BelsaBexCommunicationException
{
    public int Expected { get; }
    public int Got { get; }
    public override string Message => $"The incorrect command id was returned. Expected {Expected} but got {Got}"; 

    public OptibusIncorrectCommandException(int expected, int got)
    {
        Expected = expected;
        Got = got;
    }
}
