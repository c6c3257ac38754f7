/*
 * A stepper control that edits a RangeParameter and is laid out from a ParameterItem. The
 * constructor wraps the parameter in a stepper model and subscribes to its value and unit changes.
 * It then applies the item's colours, font, size, tooltip and visibility through ViewHelper.
 * Whenever the value changes, the value text colour shows whether it still equals the factory
 * default, unless the foreground is driven by Lua. Update hands later link changes to
 * ViewHelper.UpdateGeneric.
 */
using System;
using System.Collections.Generic;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using IxviVelStudio2.Models;
using IxviVelStudio2.UserControls;

namespace IxviVelStudio2.CustomLayout.Controls
{
    public class RangeParameterLayout : StepperControl, ILayoutViewControl
    {
        private readonly ParameterItem _item;
        private readonly RangeParameter _rangeParameter;
        private ParameterStepperControlModel _doubleStepper;
        private System.Windows.Media.Brush _oldColour;

        public RangeParameterLayout(ILuaService luaService, ParameterItem item, RangeParameter parameter)
        {
            _oldColour = Foreground;
            _item = item;
            _rangeParameter = parameter;
            _rangeParameter.OnValueChanged += _rangeParameter_OnValueChanged;
            _doubleStepper = new ParameterStepperControlModel(_rangeParameter) { ShowAllDp = true };
            StepperModel = _doubleStepper;
            Postfix = _rangeParameter.Units;
            _rangeParameter.UnitsChanged += _rangeParameter_UnitsChanged;
            LuaService = luaService;
            // ViewHelper must exist before InitialiseFromItem and UpdateFontColour run, since both
            // call it; LuaService is therefore set first.
            ViewHelper = new ViewHelper(LuaService);
            InitialiseFromItem();
            UpdateFontColour();
        }

        private void _rangeParameter_UnitsChanged(object sender, EventArgs e)
        {
            // Keeps the displayed units suffix in step with the parameter's current units.
            Postfix = _rangeParameter.Units;
        }

        private void _rangeParameter_OnValueChanged(object sender, EventArgs e)
        {
            UpdateFontColour();
        }

        private void UpdateFontColour()
        {
            // When the foreground is Lua-driven, the factory-default colouring is skipped so it
            // does not overwrite the Lua result.
            if (!_item.IsForegroundLua)
            {
                if (_rangeParameter.IsFactoryDefault)
                {
                    ValueTextBox.Foreground = (System.Windows.Media.Brush)ViewHelper.GetResource("TextControlForeground");
                    return;
                }

                ValueTextBox.Foreground = (System.Windows.Media.Brush)ViewHelper.GetResource("DifferenceFromFactoryDefaultBrush");
            }
        }

        public ILuaService LuaService { get; }

        public BaseItem Item => _item;

        public ViewHelper ViewHelper { get; set; }

        public bool CanBeMoved { get; set; }

        public void InitialiseFromItem()
        {
            // Passing false for forceLuaRun means Lua-flagged appearance settings are not
            // evaluated here; only plain values are applied, still through the Lua service.
            if (ViewHelper.TryGetValue(_item.Foreground, _item.IsForegroundLua, false, out string foreground))
            {
                Foreground = ViewHelper.GetBrush(foreground);
            }

            if (ViewHelper.TryGetValue(_item.Background, _item.IsBackgroundLua, false, out string background))
            {
                Background = ViewHelper.GetBrush(background);
            }

            if (ViewHelper.TryGetValue(_item.Font, _item.IsFontLua, false, out string font))
            {
                // The font setting is used only as a resource key, so an unknown key leaves the
                // current font unchanged.
                object fontResource = ViewHelper.GetResource(font);
                if (fontResource != null)
                {
                    FontFamily = (System.Windows.Media.FontFamily)fontResource;
                }
            }

            // Zero or negative font sizes are ignored.
            if (ViewHelper.TryGetValue(_item.FontSize, _item.IsFontSizeLua, false, out double fontSize) && fontSize > 0)
            {
                FontSize = fontSize;
            }

            if (_item.Size != null)
            {
                ViewHelper.SetDimension(_item, _item.Size, this);
            }

            ViewHelper.AddToolTip(_item, this);
            ViewHelper.SetVisibility(_item, this);
        }

        public void Update(VariableLink link)
        {
            // Position, visibility, enabled state, tooltip and alignment updates are all handled
            // by the shared helper.
            ViewHelper.UpdateGeneric(link, this);
        }

        public HighPrecisionPoint Position { get; set; }

        public IEnumerable<ILayoutViewControl> Children => null;

        public void UpdateLanguage(string languageCode)
        {
        }
    }
}
