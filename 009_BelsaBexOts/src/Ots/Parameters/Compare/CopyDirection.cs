namespace BelsaBex.Ots.Parameters.Compare
{
    /// <summary>
    /// Which way a compare copies values. Left and Right name the side the selection was made on,
    /// which is the side copied from.
    /// </summary>
    public enum CopyDirection
    {
        None,
        LeftToRight,
        RightToLeft,
        Left = LeftToRight,
        Right = RightToLeft
    }
}
