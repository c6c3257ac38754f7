namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Creates a <see cref="LuaService"/> for each request.
    /// </summary>
    public class LuaServiceFactory : ILuaServiceFactory
    {
        public ILuaService GetNewService(bool requireStartAndEndFlagsForXml)
        {
            return new LuaService(requireStartAndEndFlagsForXml);
        }
    }
}
