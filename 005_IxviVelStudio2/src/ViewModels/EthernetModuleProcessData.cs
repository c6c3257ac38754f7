/*
 * Describes one row of streamed process data: the module UID it belongs to, a parameter that
 * receives its values, and a PLC parameter ID string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Parameters;

namespace IxviVelStudio2.ViewModels
{
    public partial class EthernetModuleProcessData : ObservableObject
    {
        [ObservableProperty]
        private IParameter _linkedParameter;

        [ObservableProperty]
        private ParameterUid _moduleUid;

        public EthernetModuleProcessData(ParameterUid moduleUid, IParameter linkedParameter, string plcParameterId)
        {
            ModuleUid = moduleUid;
            LinkedParameter = linkedParameter;
            PlcParameterId = plcParameterId;
        }


        /// <summary>
        /// For example, Uid 50020 with SubIndex 3 gives "50020-03"; a null ModuleUid gives an empty
        /// string.
        /// </summary>
        public string Uid => ModuleUid is null ? string.Empty : $"{ModuleUid.Uid}-{ModuleUid.SubIndex:D2}";

        public string PlcParameterId { get; }

        /// <summary>
        /// Labels the two UID values 50020 and 50029; any other UID is shown as its number alone.
        /// </summary>
        public string UidDescription
        {
            get
            {
                return ModuleUid.Uid switch
                {
                    50020 => $"{ModuleUid.Uid} - Consuming",
                    50029 => $"{ModuleUid.Uid} - Producing",
                    _ => ModuleUid.Uid.ToString(),
                };
            }
        }
    }
}
