namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// The kind of a block. A library names a block's kind in the palette (Led, Function, Input,
    /// Output, Parameter, the link connectors); on a diagram a block reports its role there
    /// (CodeBlock, OtgBlock, Source, Destination, AutoIoBlock, the subdiagram links).
    /// </summary>
    public enum BlockType
    {
        Function,
        Led,
        Input,
        Output,
        Parameter,
        DataToLinkConnector,
        LinkToDataConnector,
        CodeBlock,
        OtgBlock,
        UserBlock,
        Source,
        Destination,
        AutoIoBlock,
        SubdiagramInput,
        SubdiagramOutput,
        AccessReference,
        MagneticCircuit,
        Menu
    }

    public enum SignalDirection
    {
        In,
        Out,
        Input = In,
        Output = Out
    }

    /// <summary>
    /// Logic signals carry true or false, data signals a number.
    /// </summary>
    public enum SignalType
    {
        Logic,
        Data
    }

    /// <summary>
    /// A system has one main diagram; state-machine diagrams are added and removed beside it.
    /// </summary>
    public enum DiagramType
    {
        Main,
        StateMachine
    }
}
