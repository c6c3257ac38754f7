/*
 * A concrete Option that adds no members of its own and only passes the connection to the base
 * constructor.
 */
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Option.Generation_3
{
    public class Encoder : Option
    {
        public Encoder(CommsConnection connection) : base(connection)
        {
        }
    }
}
