using System;
using System.ComponentModel;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// One parameter of a drive, built from its definition; raw values as the drive holds them,
    /// display values as the user sees them.
    /// </summary>
    public interface IParameter : INotifyPropertyChanged
    {
        #region Identity
        ObjectIdentifier ObjectId { get; }
        /// <summary>
        /// The id shown to the user and stored in files, e.g. P1-01.
        /// </summary>
        string ParameterId { get; }
        int GroupNumber { get; }
        int SubIndex { get; }
        /// <summary>
        /// The unique id used for bulk transfers; null where the definition gives none.
        /// </summary>
        ParameterUid BulkTransferUid { get; }
        #endregion

        #region Text
        string Description { get; }
        string UserDescription { get; set; }
        string ToolTip { get; }
        /// <summary>
        /// The parameter's name as the picker shows it: its ParameterId.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The definition's help text (its long description); empty where it gives none.
        /// </summary>
        string HelpDescription { get; }
        /// <summary>
        /// Null: the shipped definitions hold no meta description.
        /// </summary>
        string MetaDescription { get; }
        /// <summary>
        /// Null: the shipped definitions hold no menu path.
        /// </summary>
        string MenuPath { get; }
        string Units { get; set; }
        ParameterDisplayFormat DisplayFormat { get; }
        DataType DataType { get; }
        #endregion

        #region Values
        /// <summary>
        /// Setting a value that does not parse or lies outside the range leaves the value as it was.
        /// </summary>
        string DisplayValue { get; set; }
        /// <summary>
        /// The value as the picker shows it: its DisplayValue.
        /// </summary>
        string ValueString { get; }
        ValueWithStatus ValueRaw { get; set; }
        /// <summary>
        /// Raised whenever the raw value changes.
        /// </summary>
        event EventHandler OnValueChanged;
        ValueWithStatus MinRaw { get; set; }
        ValueWithStatus MaxRaw { get; set; }
        ValueWithStatus FactoryDefaultRaw { get; set; }
        ValueWithStatus UserDefaultRaw { get; set; }
        #endregion

        #region State
        bool IsReadOnly { get; }
        bool IsVisible { get; }
        bool IsUserFavorite { get; set; }
        bool IsFactoryDefault { get; }
        bool IsUserDefault { get; }
        /// <summary>
        /// Set when the value changed here and has still to be written to the drive.
        /// </summary>
        bool WriteRequired { get; set; }
        IParameterGroup OwnerGroup { get; }
        /// <summary>
        /// The drive or option the parameter belongs to.
        /// </summary>
        IDevice Device { get; }
        string ColourString { get; set; }
        /// <summary>
        /// Null: the shipped definitions say nothing of the VDD minimum.
        /// </summary>
        bool? IsAffectedByVddMinimum { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the value to the user default, or else the factory default.
        /// </summary>
        void SetParameterToDefault(bool isUserDefault, bool writeRequired);
        IParameter Clone();
        /// <summary>
        /// True for the same parameter holding the same value.
        /// </summary>
        bool Equals(IParameter other);
        #endregion
    }
}
