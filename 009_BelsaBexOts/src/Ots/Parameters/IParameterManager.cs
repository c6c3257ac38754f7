using System;
using System.Collections.Generic;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// The parameters of one drive.
    /// </summary>
    public interface IParameterManager
    {
        IEnumerable<IParameter> Parameters { get; }

        /// <summary>
        /// By the use id the definition gives, e.g. "Address"; null if none has it.
        /// </summary>
        IParameter GetParameter(string parameterUseId);

        IParameter GetParameter(ObjectIdentifier objectId);

        /// <summary>
        /// By the unique id of a bulk transfer (PUID); null if none has it.
        /// </summary>
        IParameter GetParameter(ushort uniqueId);

        /// <summary>
        /// By the id shown to the user and stored in files, e.g. "P1-01".
        /// </summary>
        IParameter FindDriveParameterById(string parameterId);

        IEnumerable<IParameterGroup> GetAllParameterGroups();

        /// <summary>
        /// The writable parameters whose value differs from the same parameter in the other set.
        /// </summary>
        IEnumerable<IParameter> GetNonMatchingParameters(IParameterManager other);

        /// <summary>
        /// True while any parameter has a write pending.
        /// </summary>
        bool HasParametersChanged { get; }

        void CancelWriteRequests();

        /// <summary>
        /// Takes values, limits, user defaults and user descriptions from a parameter file.
        /// </summary>
        void UpdateParametersFromFile(ParameterFile parameterFile);

        event EventHandler<ObjectIdentifier> ParameterValueChanged;

        /// <summary>
        /// Raised when a parameter that sets the visibility level changes.
        /// </summary>
        event EventHandler VisibilityParameterValueChanged;
    }
}
