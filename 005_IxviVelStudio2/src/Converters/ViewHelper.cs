/*
 * Two WPF value converters and a helper that applies layout item settings to WPF controls.
 * BooleanToEnabledTextConverter maps a bool to the localized enabled or disabled text.
 * DynValueConverter shows MoonSharp values as text and turns edited text back into a Lua number or
 * string. ViewHelper passes each BaseItem setting through TryGetValue, which evaluates it with the
 * Lua service, and writes the result to a FrameworkElement's size, tooltip, visibility, position
 * and alignment. The Init-style methods (SetDimension, AddToolTip, SetVisibility) run at creation,
 * and UpdateGeneric later re-evaluates only the settings flagged as Lua.
 */
using System;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Services;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelsaBex.UserFiles.OTP;
using Size = BelsaBex.UserFiles.OTP.Size;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace IxviVelStudio2.Converters
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;
    using MoonSharp.Interpreter;

    [ValueConversion(typeof(bool), typeof(string))]
    public class BooleanToEnabledTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding this converter to any target property that is not a string throws, instead
            // of returning a value WPF would have to coerce.
            if (targetType != typeof(string))
            {
                throw new InvalidOperationException("The target must be a string");
            }

            if (!(value is bool))
            {
                return string.Empty;
            }

            // The value is already known to be a bool here, so the nullable cast never falls back
            // to its default.
            return ((bool?)value).GetValueOrDefault()
                ? IxviVelStudio2.Resources.Strings.AppStrings.Enabled
                : IxviVelStudio2.Resources.Strings.AppStrings.Disabled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                // Only an exact match with the localized Enabled text gives true, so the Disabled
                // text, any other string, or a non-string all convert back to false.
                return (string)value == IxviVelStudio2.Resources.Strings.AppStrings.Enabled;
            }
            else
            {
                return false;
            }
        }
    }

    public class DynValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DynValue dynValue)
            {
                return dynValue.ToString();
            }

            string? temp = value?.ToString();
            // A null source becomes an empty string, so the bound text shows blank rather than
            // failing.
            if(temp == null) temp = string.Empty;
            return temp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strValue)
            {
                // TryParse uses the current culture here; for example "3.5" becomes the Lua number
                // 3.5 and "abc" becomes the Lua string "abc".
                if (double.TryParse(strValue, out var doubleResult))
                {
                    return DynValue.NewNumber(doubleResult);
                }
                return DynValue.NewString(strValue);
            }
            // Any value that is not a string converts back to Lua nil.
            return DynValue.Nil;
        }
    }
}
namespace IxviVelStudio2.CustomLayout.Controls
{
    public class ViewHelper
    {
        private readonly ILuaService _luaService;

        /// <summary>
        /// Falls back to "en" when no culture is set; tooltip entries are picked by matching this
        /// code against their LanguageCode.
        /// </summary>
        public string CurrentLanguageCode => IxviVelStudio2.Resources.TranslationSource.Instance.CurrentCulture?.TwoLetterISOLanguageName ?? "en";

        public ViewHelper(ILuaService luaService)
        {
            _luaService = luaService;
        }

        /// <summary>
        ///     Sets the size of a visual element
        /// </summary>
        public void SetDimension(BaseItem objType, Size dim, FrameworkElement control)
        {
            // Set the height from the .otp file provided one has been used
            if (TryGetValue(dim.Height, dim.IsHeightLua, objType.Vars.Count == 0, out double height))
            {
                // Zero or negative sizes are skipped, leaving the control's own size (for example
                // Auto) in place.
                if (height > 0)
                    control.Height = height;
            }

            // Sets the width from the .otp file provided one has been used
            if (TryGetValue(dim.Width, dim.IsWidthLua, objType.Vars.Count == 0, out double width))
            {
                if (width > 0)
                    control.Width = width;
            }
        }


        public SolidColorBrush GetBrush(string fromXml)
        {
            // An empty colour setting gives DarkRed instead of throwing.
            if (string.IsNullOrWhiteSpace(fromXml))
            {
                return Brushes.DarkRed;
            }

            // The text is first tried as a main-window resource key. A key naming a
            // SolidColorBrush returns that brush, and a key naming any other kind of resource
            // gives Red.
            object resource = GetResource(fromXml);

            if (resource != null)
            {
                if (resource is SolidColorBrush res)
                {
                    return res;
                }
                return Brushes.Red;
            }

            // Text that is not a resource key is parsed as a colour such as "#FF0000" or "Blue";
            // text ColorConverter cannot parse makes it throw.
            object value = ColorConverter.ConvertFromString(fromXml);

            return new SolidColorBrush((Color)value);
        }

        /// <summary>
        ///     Add the ToolTip to the visual element
        /// </summary>
        public void AddToolTip(BaseItem objType, FrameworkElement control)
        {
            if (objType.ToolTip == null)
                return;

            // get the tool tip text for the language
            string rawToolTip = objType.ToolTip.FirstOrDefault(t => t.LanguageCode == CurrentLanguageCode)?.Value ?? "";
            // The tooltip text is always passed through the Lua string evaluation, whether or not
            // it is flagged as Lua.
            string value = _luaService.GetStringFromLuaCode(rawToolTip);

            if (!string.IsNullOrEmpty(value))
            {
                // The width cap together with disabled horizontal scrolling makes long markdown
                // wrap inside the tooltip.
                ToolTip toolTip = new() { MaxWidth = 550 };
                toolTip.Content = new Grid
                {
                    Children =
                    {
                        new MdXaml.MarkdownScrollViewer
                        {
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                            Markdown = value,
                        }
                    }
                };

                control.ToolTip = toolTip;
            }

            // The source text is evaluated again when TryGetValue allows it, replacing the markdown
            // set above.
            if (TryGetValue(rawToolTip, objType.IsToolTipLua, objType.Vars.Count == 0, out string updatedToolTip))
            {
                // Only a tooltip built above can be updated; if the first evaluation gave empty
                // text, no tooltip exists and this step does nothing.
                if (control.ToolTip is ToolTip toolTip)
                {
                    if (toolTip.Content is Grid markdownGrid)
                    {
                        if (markdownGrid.Children[0] is MdXaml.MarkdownScrollViewer md)
                        {
                            md.Markdown = updatedToolTip;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Sets the visibility of the visual element
        /// </summary>
        public void SetVisibility(BaseItem objType, FrameworkElement control)
        {
            if (TryGetValue(objType.IsVisible, objType.IsIsVisibleLua, objType.Vars.Count == 0, out bool vis))
            {
                // A false result gives Collapsed, so the hidden control takes no layout space.
                control.Visibility = vis ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns false with a default result when the text is empty, or when it is Lua and
        /// forceLuaRun is false, which leaves those values for UpdateGeneric. Otherwise, even plain
        /// values are evaluated by the Lua service; for example "12" with isLua false and T double
        /// goes through GetDoubleFromLuaCode and returns true.
        /// </summary>
        public bool TryGetValue<T>(string value, bool isLua, bool forceLuaRun, out T result)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // if the value isn't Lua OR it is lua and it needs to be checked for period driven changes
                if (isLua == false || (isLua && forceLuaRun))
                {
                    if (typeof(T) == typeof(bool))
                    {
                        // Boxing through object lets the concrete bool be cast to the generic T,
                        // which a direct cast does not allow.
                        result = (T)(object)_luaService.GetBoolFromLuaCode(value);
                    }
                    else if (typeof(T) == typeof(double))
                    {
                        result = (T)(object)_luaService.GetDoubleFromLuaCode(value);
                    }
                    else if (typeof(T) == typeof(string))
                    {
                        result = (T)(object)_luaService.GetStringFromLuaCode(value);
                    }
                    else
                    {
                        // Fallback to dynamic evaluation
                        T temp = _luaService.RunLuaCode<T>(value);
                        // The fallback path rejects a null result when T cannot hold null.
                        if (temp == null && Nullable.GetUnderlyingType(typeof(T)) == null)
                        {
                            throw new InvalidOperationException("Cannot assign null to a non-nullable value type.");
                        }
                        result = temp ?? default;
                    }

                    return true;
                }
            }

            result = default;
            return false;
        }


        /// <summary>
        /// Called on each link update. It re-evaluates only the settings flagged as Lua, skips
        /// position for LineItem, and reapplies horizontal alignment every time.
        /// </summary>
        public void UpdateGeneric(VariableLink link, FrameworkElement control)
        {
            if (link.ObjectType is not LineItem)
            {
            if (link.ObjectType.Position.IsXLua)
            {
                var v = _luaService.GetDoubleFromLuaCode(link.ObjectType.Position.X);
                // Canvas.SetLeft and SetTop only take effect when the control's parent is a
                // Canvas.
                Canvas.SetLeft(control, v);
            }

            if (link.ObjectType.Position.IsYLua)
            {
                var v = _luaService.GetDoubleFromLuaCode(link.ObjectType.Position.Y);
                Canvas.SetTop(control, v);
            }
            }

            if (link.ObjectType.IsIsVisibleLua)
            {
                var v = _luaService.GetBoolFromLuaCode(link.ObjectType.IsVisible);
                control.Visibility = v ? Visibility.Visible : Visibility.Collapsed;
            }

            if (link.ObjectType.IsEnabledLua)
            {
                var v = _luaService.GetBoolFromLuaCode(link.ObjectType.IsEnabled);
                control.IsEnabled = v;
            }

            if (link.ObjectType.IsToolTipLua && link.ObjectType.ToolTip != null)
            {
                UpdateToolTip(link, control);
            }

            control.HorizontalAlignment = ConvertHorizontalAlignment(link.ObjectType.HorizontalAlignment);
        }


        private void UpdateToolTip(VariableLink link, FrameworkElement control)
        {
            // Picks the tooltip entry whose language matches the current UI language.
            string language = link.ObjectType.ToolTip?.FirstOrDefault(t => t.LanguageCode == CurrentLanguageCode)?.Value;

            string value = _luaService.GetStringFromLuaCode(language) ?? "";

            // Reuses the markdown viewer built by AddToolTip when there is one; otherwise the
            // tooltip is replaced with the plain evaluated text.
            if (control.ToolTip is ToolTip toolTip)
            {
                if (toolTip.Content is Grid markdownGrid)
                {
                    if (markdownGrid.Children[0] is MdXaml.MarkdownScrollViewer md)
                    {
                        md.Markdown = value;
                        return;
                    }
                }
            }

            control.ToolTip = value;
        }

        private HorizontalAlignment ConvertHorizontalAlignment(BelsaBex.UserFiles.OTP.HorizontalAlignment objectTypeHorizontalAlignment)
        {
            // Any alignment value not listed maps to Center.
            HorizontalAlignment fromOtp = objectTypeHorizontalAlignment switch
            {
                BelsaBex.UserFiles.OTP.HorizontalAlignment.Left => HorizontalAlignment.Left,
                BelsaBex.UserFiles.OTP.HorizontalAlignment.Center => HorizontalAlignment.Center,
                BelsaBex.UserFiles.OTP.HorizontalAlignment.Right => HorizontalAlignment.Right,
                BelsaBex.UserFiles.OTP.HorizontalAlignment.Stretch => HorizontalAlignment.Stretch,
                _ => HorizontalAlignment.Center,
            };

            return fromOtp;
        }

        /// <summary>
        /// Gets a resource from the main window
        /// </summary>
        public object GetResource(string resource)
        {
            if (string.IsNullOrWhiteSpace(resource))
            {
                throw new ArgumentNullException(nameof(resource));
            }

            // Yields null when there is no application or main window, or when the key is not
            // found; GetBrush and font lookup treat null as "not a resource".
            return System.Windows.Application.Current?.MainWindow?.TryFindResource(resource);
        }

        public void UpdateLanguage()
        {

        }
    }
}
