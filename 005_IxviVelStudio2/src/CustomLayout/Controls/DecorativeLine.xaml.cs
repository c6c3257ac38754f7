namespace IxviVelStudio2.CustomLayout.Controls
{
	using BelsaBex.Ots;
	using BelsaBex.Ots.BlockDiagram.Structure;
	using BelsaBex.Ots.CustomLayout;
	using BelsaBex.Ots.Parameters;
	using BelsaBex.Ots.Services;
	using BelsaBex.UserFiles.OTP;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;

	/// <summary>
	/// Interaction logic for DecorativeLine.xaml
	/// </summary>
	public partial class DecorativeLine : UserControl, ILayoutViewControl
	{
		private readonly LineItem _item;

		public DecorativeLine(ILuaService luaService, LineItem item)
		{
			_item = item;
			this.LuaService = luaService;
			InitializeComponent();
			this.ViewHelper = new ViewHelper(this.LuaService);
			this.InitialiseFromItem();
		}

		public ILuaService LuaService { get; }

		public BaseItem Item { get => _item; }

		public ViewHelper ViewHelper { get; set; }

		public bool CanBeMoved { get; set; }

		public void InitialiseFromItem()
		{
			//For this static control, we should only use the value once upon initialisation!
			bool useValue = _item.Vars.Count == 0;

			this.Name = _item.Name;

			// Each end point and stroke value is set only when TryGetValue succeeds, so a value
			// that cannot be read keeps the Line default.
			if (this.ViewHelper.TryGetValue(_item.Position.X, _item.Position.IsXLua, useValue, out double x1))
			{
				this.TheLine.X1 = x1;
			}

			if (this.ViewHelper.TryGetValue(_item.Position.Y, _item.Position.IsYLua, useValue, out double y1))
			{
				this.TheLine.Y1 = y1;
			}

			if (this.ViewHelper.TryGetValue(_item.EndPosition.X, _item.EndPosition.IsXLua, useValue, out double x2))
			{
				this.TheLine.X2 = x2;
			}

			if (this.ViewHelper.TryGetValue(_item.EndPosition.Y, _item.EndPosition.IsYLua, useValue, out double y2))
			{
				this.TheLine.Y2 = y2;
			}

			if (this.ViewHelper.TryGetValue(_item.StrokeThickness, _item.IsStrokeThicknessLua, useValue, out double thickness))
			{
				this.TheLine.StrokeThickness = thickness;
			}

			if (this.ViewHelper.TryGetValue(_item.Stroke, _item.IsStrokeLua, useValue, out string colour))
			{
				this.TheLine.Stroke = (Brush)this.ViewHelper.GetBrush(colour);
			}

			// The tooltip and visibility go on the inner line rather than the user control, so
			// they act on the drawn line itself.
			this.ViewHelper.AddToolTip(_item, this.TheLine);
			this.ViewHelper.SetVisibility(_item, this.TheLine);
		}

        /// <summary>
        /// Re-runs only the Lua-backed values; fixed values keep what InitialiseFromItem gave them.
        /// </summary>
        public void Update(VariableLink link)
        {
            // placeholder, if we need to do anything to update the variables
            // but currently all work is done in the viewhelper (done in the initialiseFromItem)

            this.ViewHelper.UpdateGeneric(link, this);

			//Update the stroke if needed
			if (_item.IsStrokeLua)
			{
				string colour = this.LuaService.GetStringFromLuaCode(_item.Stroke);
				// Unlike the grid, a Lua colour goes through GetBrush here, the same path used
				// when the line is first set up.
				this.TheLine.Stroke = (Brush)this.ViewHelper.GetBrush(colour);
			}
			//Update the stroke thickness if needed
			if (_item.IsStrokeThicknessLua)
			{
				// Each Lua coordinate is read by its own call, so a moved line is updated one end
				// at a time.
				double thickness = this.LuaService.GetDoubleFromLuaCode(_item.StrokeThickness);
				this.TheLine.StrokeThickness = thickness;
			}
			//Update the startPosition if needed
			if (_item.Position.IsXLua)
			{
				double x = this.LuaService.GetDoubleFromLuaCode(_item.Position.X);
				this.TheLine.X1 = x;
			}
			if (_item.Position.IsYLua)
			{
				double y = this.LuaService.GetDoubleFromLuaCode(_item.Position.Y);
				this.TheLine.Y1 = y;
			}
			//Update the endPosition if needed
			if (_item.EndPosition.IsXLua)
			{
				double x = this.LuaService.GetDoubleFromLuaCode(_item.EndPosition.X);
				this.TheLine.X2 = x;
			}
			if (_item.EndPosition.IsYLua)
			{
				double y = this.LuaService.GetDoubleFromLuaCode(_item.EndPosition.Y);
				this.TheLine.Y2 = y;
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
