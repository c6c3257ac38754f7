/*
 * Builds a WPF Grid from a GridItem. Each stored row height and column width string becomes a
 * GridLength, and the control factory is asked for one control per child item, which is then
 * placed in its cell. Background, size, tooltip and visibility are applied last through a
 * ViewHelper. The constructor runs the whole build once, so the factory and Lua service must be
 * usable by then. Update re-evaluates only a Lua-driven background itself and hands everything
 * else to ViewHelper.UpdateGeneric.
 */
namespace IxviVelStudio2.CustomLayout.Controls
{
    using BelsaBex.Ots;
    using BelsaBex.Ots.BlockDiagram.Structure;
    using BelsaBex.Ots.CustomLayout;
    using BelsaBex.Ots.Parameters;
    using BelsaBex.Ots.Services;
    using BelsaBex.UserFiles.OTP;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class DecorativeGrid : Grid, ILayoutViewControl
    {
        private readonly GridItem _item;
        private readonly string _workingPath;
        private readonly ControlFactory _factory;

        /// <summary>
        /// The ViewHelper is created before InitialiseFromItem runs because every styling step
        /// there calls through it.
        /// </summary>
        public DecorativeGrid(ILuaService luaService, GridItem item, string workingPath, ControlFactory factory)
        {
            _item = item;
            _workingPath = workingPath;
            _factory = factory;
            this.LuaService = luaService;
            this.ViewHelper = new ViewHelper(this.LuaService);
            this.InitialiseFromItem();
        }

        public ILuaService LuaService { get; }

        public BaseItem Item { get => _item; }

        public ViewHelper ViewHelper { get; set; }

        public bool CanBeMoved { get; set; }

        public void InitialiseFromItem()
        {
            this.Name = _item.Name;

            // The GridLength converter parses the same strings XAML accepts, for example "Auto",
            // "*", "2*" or "40". A string it cannot parse throws and aborts construction of the
            // grid.
            TypeConverter t = TypeDescriptor.GetConverter(typeof(GridLength));

            //row defs
            foreach (var rowDef in _item.RowDefinitions)
            {
                this.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = (GridLength)t.ConvertFromString(rowDef.Height) });
            }

            //col defs
            foreach (var colDef in _item.ColumnDefinitions)
            {
                this.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = (GridLength)t.ConvertFromString(colDef.Width) });
            }

            //controls into grid
            foreach (var controlItem in _item.Items)
            {
                // The factory result is used only if it is a UIElement. A null or non-visual
                // result is skipped, so one unbuildable child does not stop the rest of the grid.
                UIElement? control = this._factory.GetControl(controlItem) as UIElement;

                if (control != null)
                {
                    // Indexes and spans are taken as stored. WPF clamps an index past the defined
                    // rows or columns to the last one, so a row of 5 in a three-row grid lands in
                    // row 2.
                    System.Windows.Controls.Grid.SetRow(control, controlItem.Grid_Row);
                    System.Windows.Controls.Grid.SetColumn(control, controlItem.Grid_Column);

                    System.Windows.Controls.Grid.SetRowSpan(control, controlItem.Grid_RowSpan);
                    System.Windows.Controls.Grid.SetColumnSpan(control, controlItem.Grid_ColumnSpan);

                    base.Children.Add(control);
                }
            }

            //background

            if (this.ViewHelper.TryGetValue(_item.Background, _item.IsBackgroundLua, false, out string background))
            {
                this.Background = (Brush)this.ViewHelper.GetBrush(background);
            }

            // With no Size, the grid keeps whatever size the surrounding layout gives it.
            if (_item.Size != null)
            {
                this.ViewHelper.SetDimension(_item, _item.Size, this);
            }

            this.ViewHelper.AddToolTip(_item, this);
            this.ViewHelper.SetVisibility(_item, this);
        }

        public void Update(VariableLink link)
        {
            // Only a Lua background is recomputed on each update. A fixed background set at
            // initialisation stays as it is.
            if (_item.IsBackgroundLua)
            {
                string backgroundString = this.LuaService.GetStringFromLuaCode(_item.Background);
                // The Lua result is resolved through the helper's brush lookup, as at initialisation.
                this.Background = (Brush)this.ViewHelper.GetBrush(backgroundString);
            }

            this.ViewHelper.UpdateGeneric(link, this);
        }

        public HighPrecisionPoint Position { get; set; }

        /// <summary>
        /// A new list is built on every read, so callers get a snapshot. Children that are plain
        /// UIElements rather than layout view controls are left out, which lets callers walk nested
        /// layouts.
        /// </summary>
        public IEnumerable<ILayoutViewControl>? Children
        {
            get
            {
                List<ILayoutViewControl> controls = new List<ILayoutViewControl>();
                foreach (var child in base.Children)
                {
                    if (child is ILayoutViewControl control)
                    {
                        controls.Add(control);
                    }
                }

                return controls;
            }
        }

        public void UpdateLanguage(string languageCode)
        {
            //do nothing, this control does not currently support any language features - though text areas can in the future...
        }
    }
}
