namespace IxviVelStudio2.CustomLayout.Controls
{
    using BelsaBex.Ots;
    using BelsaBex.Ots.BlockDiagram.Structure;
    using BelsaBex.Ots.CustomLayout;
    using BelsaBex.Ots.Parameters;
    using BelsaBex.Ots.Services;
    using BelsaBex.UserFiles.OTP;
    using IxviVelStudio2.UserControls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using static IxviVelStudio2.UserControls.Led;

    /// <summary>
    /// Interaction logic for LedLayout.xaml
    /// </summary>
    public partial class LedLayout : UserControl, ILayoutViewControl
    {
        private readonly LedItem _item;

        public LedLayout(ILuaService luaService, LedItem item)
        {
            this.LuaService = luaService;
            this._item = item;
            this.ViewHelper = new ViewHelper(this.LuaService);
            // The helper exists before InitializeComponent, and InitialiseFromItem runs after it,
            // so the named LED part is in place when it is used.
            InitializeComponent();
            this.InitialiseFromItem();
        }

        public ILuaService LuaService { get; }

        public void InitialiseFromItem()
        {
            // Initialising stops here when no helper has been set, leaving the name, colours and
            // size unset.
            if (this.ViewHelper == null)
            {
                return;
            }

            //For this static control, we should only use the value once upon initialisation!
            bool useValue = _item.Vars.Count == 0;

            this.Name = this._item.Name;

            //set IsSquare
            if (this.ViewHelper.TryGetValue(_item.IsSquare, _item.IsIsSquareLua, useValue, out bool isSquare))
            {
                this.LedControl.IsSquare = isSquare;
            }

            //set ON state colour
            if (this.ViewHelper.TryGetValue(_item.OnColour, _item.IsOnColourLua, useValue, out string colour))
            {
                this.LedControl.LedColor = this.ViewHelper.GetBrush(colour);
            }

            //set OFF state colour
            if (this.ViewHelper.TryGetValue(_item.OffColour, _item.IsOffColourLua, useValue, out string colourOff))
            {
                this.LedControl.LedOffColor = this.ViewHelper.GetBrush(colourOff);
            }

            if (_item.Size != null)
            {
                // The size is applied to the inner LED, while the tooltip and visibility go on the
                // whole control.
                this.ViewHelper.SetDimension(_item, _item.Size, this.LedControl);
            }

            this.ViewHelper.AddToolTip(_item, this);
            this.ViewHelper.SetVisibility(_item, this);
        }

        public BaseItem Item { get => this._item; }

        public ViewHelper ViewHelper { get; set; }

        public bool CanBeMoved { get; set; }

        public void Update(VariableLink link)
        {
            // Appearance is brought up to date before the on/off state.
            this.UpdateVisuals(link);
            this.UpdateLedValue();
        }

        private void UpdateVisuals(VariableLink link)
        {
            // The null check lets Update run even after ViewHelper has been cleared, because its
            // setter is public.
            this.ViewHelper?.UpdateGeneric(link, this);

            //Update the shape if needed
            if (_item.IsIsSquareLua)
            {
                var shape = this.LuaService.GetBoolFromLuaCode(_item.IsSquare);
                this.LedControl.IsSquare = shape;
            }

            //Update ON state colour
            if (_item.IsOnColourLua)
            {
                var colour = this.LuaService.GetStringFromLuaCode(_item.OnColour);
                // Both colours from Lua are resolved through the helper's brush lookup, as at
                // initialisation.
                this.LedControl.LedColor = this.ViewHelper?.GetBrush(colour) ?? this.LedControl.LedColor;
            }

            //Update OFF state colour
            if (_item.IsOffColourLua)
            {
                var colour = this.LuaService.GetStringFromLuaCode(_item.OffColour);
                this.LedControl.LedOffColor = this.ViewHelper?.GetBrush(colour) ?? this.LedControl.LedOffColor;
            }
        }

        private void UpdateLedValue()
        {
            //Update the value if needed
            //If not empty or not 0, GetBoolFromLua... as the state is now based on the value - TRUE indicates ON
            if (_item.IsOnValueLua)
            {
                var value = this.LuaService.GetBoolFromLuaCode(_item.OnValue);
                // True from Lua means On; anything read as false means Off.
                this.LedControl.State = value ? States.On : States.Off;
            }
        }

        public HighPrecisionPoint Position { get; set; }

        public IEnumerable<ILayoutViewControl>? Children
        {
            get
            {
                //do nothing, this control does not support children
                return null;
            }
        }

        public void UpdateLanguage(string languageCode)
        {
            //do nothing, this control does not currently support any language features - though text areas can in the future...
        }
    }
}
