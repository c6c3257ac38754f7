using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Scope;

namespace IxviVelStudio2.UserControls
{
    /// <summary>
    /// The wrapper class for source values in comboboxes.
    /// </summary>
    public class ValueWrapper
    {

        // Public Constructors

        /// <summary>
        /// This constructor is used for parameters.
        /// </summary>
        /// <param name="parameter">The corresponding parameter.</param>
        public ValueWrapper(IParameter parameter)
        {
            Parameter = parameter;
            // The caption comes from the parameter description, not its identifier, so filtering
            // on text alone would miss a typed identifier.
            Caption = Parameter.Description;
            Id = parameter.ParameterId;
            ToolTip = parameter.ToolTip;
        }

        /// <summary>
        /// This constructor is used for scope channels; Parameter stays null, so exactly one of
        /// Channel and Parameter is set for each wrapper.
        /// </summary>
        public ValueWrapper(IScopeChannel channel)
        {
            Channel = channel;
            Caption = Channel.Name;
            // For channels the Id holds the channel UID, so Id values from the two constructors
            // are not comparable with each other.
            Id = channel.Uid;
            ToolTip = channel.Description;
        }


        // Public Properties

        /// <summary>
        /// This property stores the corresponding channel, if the source is channel based. 
        /// When the source is parameter based, it is set to null.
        /// </summary>
        public IScopeChannel Channel { get; }

        /// <summary>
        /// This property stores the corresponding parameter, if the source is parameter based. 
        /// When the source is channel based, it is set to null.
        /// </summary>
        public IParameter Parameter { get; }

        /// <summary>
        /// This property stores the Id for the parameter or the UID for the channel.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the caption that is displayed in the combobox. If channel-based, it is the channel name. 
        /// If parameter-based, the parameter description.
        /// </summary>
        public string Caption { get; }


        /// <summary>
        /// Gets the value of the tooltip of the combobox item.
        /// </summary>
        public string ToolTip { get; }

    }
}
