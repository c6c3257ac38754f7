namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Hands out independent Lua services, so each view has its own globals and statistics.
    /// </summary>
    public interface ILuaServiceFactory
    {
        /// <summary>
        /// A new service; with requireStartAndEndFlagsForXml only text in { } is run as Lua.
        /// </summary>
        ILuaService GetNewService(bool requireStartAndEndFlagsForXml);
    }
}
