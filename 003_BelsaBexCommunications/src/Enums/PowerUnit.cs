namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Unit of a drive's power rating; the drives send 1 for kW.
    /// </summary>
    public enum PowerUnit
    {
        Hp = 0,
        Kw = 1,
        HorsePower = Hp,
        KW = Kw,
        kW = Kw,
    }
}
