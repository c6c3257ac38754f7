using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The Ethernet module's own parameters, built from the definition the databases hold for the
    /// id code the module reports; none until the module has reported one that is known.
    /// </summary>
    public partial class EthernetModule
    {
        #region Fields
        private readonly IDriveDefinitionRepro _repro;
        private readonly ILuaService _luaService;
        #endregion

        public IParameterManager ParameterManager { get; private set; }

        private ParameterManager CreateParameterManager(OptiDriveDefinition definition)
        {
            return new ParameterManager(definition, null, _luaService) { Device = this };
        }

        /// <summary>
        /// Asks the module for its identity; an option whose id code has a definition at the
        /// module's version gets that definition's parameters.
        /// </summary>
        private async Task ReadParameterDefinitionAsync()
        {
            if (_repro == null)
            {
                return;
            }

            DeviceInformation identity;
            var connection = ConnectionManager.Connection;
            await connection.Start().ConfigureAwait(false);
            try
            {
                identity = await new OptidriveManager(connection).ReadDriveInformationAsync(DeviceAddress, IdentityAttributes.VersionInfo).ConfigureAwait(false);
            }
            catch (NoResponseException ex)
            {
                Log.LogWarning(ex, "{Module} did not tell its identity", ModuleIp);
                return;
            }
            finally
            {
                await connection.Stop(false).ConfigureAwait(false);
            }

            var definition = identity.Type == DeviceType.Option ? _repro.GetDefinition(identity.IdCode, new IdlVersion(Info.Version)) : null;
            if (definition != null)
            {
                ParameterManager = CreateParameterManager(definition);
            }
        }
    }
}
