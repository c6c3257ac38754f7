/*
 * A ComboBox bound to a ListParameter. Its options feed ItemsSource, and DisplayValue is two-way
 * bound to the selection, so picking an entry writes straight back to the parameter. The
 * foreground signals whether the parameter differs from its factory default. On every
 * OnValueChanged it switches between the original foreground and the
 * DifferenceFromFactoryDefaultBrush resource, unless the foreground is Lua-driven. Other styling
 * is read from the ParameterItem once at construction, and Update only delegates to
 * ViewHelper.UpdateGeneric.
 */
namespace IxviVelStudio2.CustomLayout.Controls
{
    using BelsaBex.Ots;
    using BelsaBex.Ots.BlockDiagram.Structure;
    using BelsaBex.Ots.CustomLayout;
    using BelsaBex.Ots.Parameters;
    using BelsaBex.Ots.Services;
    using BelsaBex.UserFiles.OTP;
    using System;
    using System.Collections.Concurrent;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    public class ListParameterLayout : ComboBox, ILayoutViewControl
    {
        private readonly ParameterItem _item;
        private ListParameter _listParameter;
        /// <summary>
        /// Captured in the constructor before InitialiseFromItem applies the style or item
        /// foreground. This is the colour restored whenever the parameter returns to its factory
        /// default.
        /// </summary>
        private Brush _oldColour;

        public ListParameterLayout(ILuaService luaService, ParameterItem item, ListParameter parameter)
        {
            _oldColour = Foreground;
            _listParameter = parameter;
            _item = item;
            LuaService = luaService;
            ViewHelper = new ViewHelper(LuaService);
            // Initialisation runs before UpdateFontColour, so the factory-default colouring
            // overrides a fixed item foreground from the start. The event subscription comes last.
            InitialiseFromItem();
            UpdateFontColour();
            _listParameter.OnValueChanged += _listParameter_OnValueChanged;
        }

        void _listParameter_OnValueChanged(object sender, EventArgs e)
        {
            UpdateFontColour();
        }

        private void UpdateFontColour()
        {
            //Do nothing as we are using a Lua Bind...
            if (_item.IsForegroundLua)
            {
                return;
            }

            // Invoke runs the change synchronously on the control's dispatcher thread. This lets
            // the value-changed handler fire from any thread without touching Foreground off the
            // UI thread.
            Dispatcher.Invoke(() =>
            {
                if (_listParameter.IsFactoryDefault)
                {
                    Foreground = _oldColour;
                }
                else
                {
                    var brush = ViewHelper.GetResource("DifferenceFromFactoryDefaultBrush");
                    Foreground = (Brush)brush;
                }
            });
        }

        public ILuaService LuaService { get; }

        public BaseItem Item { get => _item; }

        public ViewHelper ViewHelper { get; set; } 

        public bool CanBeMoved { get; set; }

        public void InitialiseFromItem()
        {
            Binding _optionsBinding = new Binding(nameof(ListParameter.Options))
            {
                Source = _listParameter
            };
            // With TwoWay mode and the PropertyChanged trigger, a new selection is written to
            // DisplayValue immediately rather than on focus loss.
            Binding _selectedOptionsBinding = new Binding(nameof(ListParameter.DisplayValue))
            {
                Source = _listParameter,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            Cursor = Cursors.Hand;
            Name = _item.Name;

            this.SetBinding(ItemsControl.ItemsSourceProperty, _optionsBinding);
            this.SetBinding(Selector.SelectedItemProperty, _selectedOptionsBinding);

            // The shared style is applied only if the resource exists and is a Style. It is
            // applied before the item's own colours and font so those can override it.
            if (this.ViewHelper.GetResource("ListParameter") is Style style)
            {
                this.Style = style;
            }

            //set foreground
            if (this.ViewHelper.TryGetValue(_item.Foreground, _item.IsForegroundLua, false, out string foreground))
            {
                this.Foreground = (Brush)this.ViewHelper.GetBrush(foreground);
            }

            //set background
            if (this.ViewHelper.TryGetValue(_item.Background, _item.IsBackgroundLua, false, out string background))
            {
                this.Background = (Brush)this.ViewHelper.GetBrush(background);
            }

            //set font
            if (this.ViewHelper.TryGetValue(_item.Font, _item.IsFontLua, false, out string font))
            {
                if (this.ViewHelper.GetResource(font) is FontFamily fontResource)
                {
                    this.FontFamily = fontResource;
                }
            }

            //set fontsize
            if (this.ViewHelper.TryGetValue(_item.FontSize, _item.IsFontSizeLua, false, out double fontSize) && fontSize > 0)
            {
                this.FontSize = fontSize;
            }

            if (_item.Size != null)
            {
                this.ViewHelper.SetDimension(_item, _item.Size, this);
            }

            this.ViewHelper.AddToolTip(_item, this);
            this.ViewHelper.SetVisibility(_item, this);
        }

        /// <summary>
        /// The options and selection follow the parameter through the bindings, and the colour
        /// through OnValueChanged. So only the generic update is needed here.
        /// </summary>
        public void Update(VariableLink link)
        {
            this.ViewHelper.UpdateGeneric(link, this);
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
