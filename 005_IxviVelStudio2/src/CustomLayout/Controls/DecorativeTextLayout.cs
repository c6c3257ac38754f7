/*
 * Shows TextItem text in the helper's current language, styled with foreground, background, font,
 * size, bold, italic and underline. Each of these can be a fixed value or Lua code. The
 * constructor indexes the per-language texts by language code before InitialiseFromItem reads
 * them, so that order matters. Initialisation applies every property once through
 * ViewHelper.TryGetValue. Update re-evaluates through the Lua service only the properties flagged
 * as Lua. UpdateLanguage re-picks the text for the helper's current language code.
 */
namespace IxviVelStudio2.CustomLayout.Controls
{
    using BelsaBex.Ots;
    using BelsaBex.Ots.BlockDiagram.Structure;
    using BelsaBex.Ots.CustomLayout;
    using BelsaBex.Ots.Services;
    using BelsaBex.UserFiles.OTP;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class DecorativeTextLayout : TextBlock, ILayoutViewControl
    {
        private readonly TextItem _item;
        /// <summary>
        /// Maps a language code to that language's raw text, which is Lua source when IsTextLua is
        /// set.
        /// </summary>
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        public DecorativeTextLayout(ILuaService luaService, TextItem item)
        {
            _item = item;

            if (_item.Text != null)
            {
                foreach (var text in _item.Text)
                {
                    // TryAdd keeps the first entry for a language code, so later duplicates are
                    // ignored rather than throwing.
                    _texts.TryAdd(text.LanguageCode, text.Value);
                }
            }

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

            this.TextWrapping = TextWrapping.Wrap;

            //For text areas, we should only use the value once upon initialisation!
            bool useValue = _item.Vars.Count == 0;

            #region Set text based on Language:

            if (_item.Text != null)
            {
                var textString = string.Empty;

                // If there is no entry for the current language, the text becomes empty instead of
                // falling back to another language.
                if (_texts.TryGetValue(this.ViewHelper.CurrentLanguageCode, out var text))
                {
                    // The Boolean result is not checked, so the text is whatever the helper writes
                    // to the out value.
                    this.ViewHelper.TryGetValue(text, _item.IsTextLua, useValue, out textString);
                }

                this.Text = textString;
            }

            //set foreground
            if (this.ViewHelper.TryGetValue(_item.Foreground, _item.IsForegroundLua, useValue, out string foreground))
            {
                this.Foreground = (Brush)this.ViewHelper.GetBrush(foreground);
            }

            //set background
            if (this.ViewHelper.TryGetValue(_item.Background, _item.IsBackgroundLua, useValue, out string background))
            {
                this.Background = (Brush)this.ViewHelper.GetBrush(background);
            }

            //set font
            if (this.ViewHelper.TryGetValue(_item.Font, _item.IsFontLua, useValue, out string font))
            {
                if (this.ViewHelper.GetResource(font) is FontFamily fontResource)
                {
                    this.FontFamily = fontResource;
                }
            }

            //set fontsize
            if (this.ViewHelper.TryGetValue(_item.FontSize, _item.IsFontSizeLua, useValue, out double fontSize) && fontSize > 0)
            {
                this.FontSize = fontSize;
            }

            //set bold
            if (this.ViewHelper.TryGetValue(_item.Bold, _item.IsBoldLua, useValue, out bool isBold))
            {
                if (isBold)
                {
                    this.FontWeight = FontWeights.Bold;
                }
                else
                {
                    this.FontWeight = FontWeights.Normal;
                }
            }

            //set italic
            if (this.ViewHelper.TryGetValue(_item.Italic, _item.IsItalicLua, useValue, out bool isItalic))
            {
                if (isItalic)
                {
                    this.FontStyle = FontStyles.Italic;
                }
                else
                {
                    this.FontStyle = FontStyles.Normal;
                }
            }

            //set underlined
            if (this.ViewHelper.TryGetValue(_item.Underlined, _item.IsUnderlinedLua, useValue, out bool isUnderlined))
            {
                // Setting null removes all decorations, not just the underline.
                if (isUnderlined)
                {
                    this.TextDecorations = System.Windows.TextDecorations.Underline;
                }
                else
                {
                    this.TextDecorations = null;
                }
            }

            #endregion

            if (_item.Size != null)
            {
                this.ViewHelper.SetDimension(_item, _item.Size, this);
            }

            this.ViewHelper.AddToolTip(_item, this);
            this.ViewHelper.SetVisibility(_item, this);
        }

        /// <summary>
        /// The generic update runs first, then each Lua-flagged property is recomputed. Fixed
        /// values set at initialisation are not touched here.
        /// </summary>
        public void Update(VariableLink link)
        {
            this.ViewHelper.UpdateGeneric(link, this);

            #region Update Text:

            // Fixed text is not re-read on updates; only Lua text is recomputed.
            if (_item.IsTextLua && _item.Text != null)
            {
                var textString = string.Empty;

                if (_texts.TryGetValue(this.ViewHelper.CurrentLanguageCode, out var text))
                {
                    // A null Lua result is turned into an empty string so the TextBlock is cleared
                    // rather than given null.
                    textString = this.LuaService.GetStringFromLuaCode(text) ?? "";
                }

                this.Text = textString;
            }

			//set font
			if (_item.IsFontLua)
			{
				// If the Lua result does not name a FontFamily resource, the current font is kept.
				var font = this.LuaService.GetStringFromLuaCode(_item.Font);
				if (this.ViewHelper.GetResource(font) is FontFamily fontResource)
				{
					this.FontFamily = fontResource;
				}
			}

			//set fontsize
			if (_item.IsFontSizeLua)
			{
				// As at initialisation, a computed size of zero or less leaves the font size
				// unchanged.
				var fontSize = this.LuaService.GetDoubleFromLuaCode(_item.FontSize);
				if (fontSize > 0)
				{
					this.FontSize = fontSize;
				}
			}

			//set foreground
			if (_item.IsForegroundLua)
			{
				var foreground = this.LuaService.GetStringFromLuaCode(_item.Foreground);
				// Colours from Lua are resolved through the helper's brush lookup, as at
				// initialisation.
				this.Foreground = (Brush)this.ViewHelper.GetBrush(foreground);
			}

			//set background
			if (_item.IsBackgroundLua)
			{
				var background = this.LuaService.GetStringFromLuaCode(_item.Background);
				this.Background = (Brush)this.ViewHelper.GetBrush(background);
			}

			//set bold
			if (_item.IsBoldLua)
			{
				// Each Lua Boolean style is applied in both directions, so the style toggles as
				// the script result changes.
				var isBold = this.LuaService.GetBoolFromLuaCode(_item.Bold);
				if (isBold)
				{
					this.FontWeight = FontWeights.Bold;
				}
				else
				{
					this.FontWeight = FontWeights.Normal;
				}
			}

			//set italic
			if (_item.IsItalicLua)
			{
				var isItalic = this.LuaService.GetBoolFromLuaCode(_item.Italic);
				if (isItalic)
				{
					this.FontStyle = FontStyles.Italic;
				}
				else
				{
					this.FontStyle = FontStyles.Normal;
				}
			}

			//set underlined
			if (_item.IsUnderlinedLua)
			{
				var isUnderlined = this.LuaService.GetBoolFromLuaCode(_item.Underlined);
				if (isUnderlined)
				{
					this.TextDecorations = System.Windows.TextDecorations.Underline;
				}
				else
				{
					this.TextDecorations = null;
				}
			}

			#endregion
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

        /// <summary>
        /// The text is looked up by ViewHelper.CurrentLanguageCode, so that code must already
        /// reflect the new language when this runs.
        /// </summary>
        public void UpdateLanguage(string languageCode)
        {
            string textString = string.Empty;

            //For text areas, we should only use the value once upon initialisation!
            bool useValue = _item.Vars.Count == 0;

            #region Set text based on Language:

            // A language with no entry clears the text. When the item has no texts at all, _texts
            // is empty and the text also becomes empty.
            if (_texts.TryGetValue(this.ViewHelper.CurrentLanguageCode, out var text))
            {
                this.ViewHelper.TryGetValue(text, _item.IsTextLua, useValue, out textString);
            }

            #endregion

            this.Text = textString;
        }
    }
}
