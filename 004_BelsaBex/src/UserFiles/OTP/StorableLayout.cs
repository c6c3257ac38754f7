/*
 * Models a user-designed canvas layout under a Canvas root: page size, includes, a tree of visual
 * items and supported devices. Each item appears as an Image, Led, Line, TextBlock, Parameter or
 * Grid element. GridItem repeats that mapping, so grids nest to any depth. Most visual values are
 * strings, so they can hold a literal or Lua text. Each paired Is…Lua property is XmlIgnore and
 * calls LuaUtils.ContainsLua on demand. DefaultValue lets XmlSerializer skip values still at their
 * default. Where the initializer matches, an omitted value reads back unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BelsaBex.UserFiles.OTP
{
	[Serializable]
	[XmlRoot("Canvas")]
	public class StorableLayout
	{
		/// <summary>
		/// Attributes at 0, empty or A4Portrait are omitted on save. The initializers restore the
		/// same values on load.
		/// </summary>
		[XmlAttribute("FileVersion")]
		[DefaultValue(0)]
		public int FileVersion { get; set; }

		[XmlAttribute("Header")]
		[DefaultValue("")]
		public string Header { get; set; } = "";

		[XmlAttribute("PresetSize")]
		[DefaultValue(CanvasSize.A4Portrait)]
		public CanvasSize PresetSize { get; set; } = CanvasSize.A4Portrait;

		[XmlAttribute("CustomWidth")]
		[DefaultValue(0.0d)]
		public double CustomWidth { get; set; }

		[XmlAttribute("CustomHeight")]
		[DefaultValue(0.0d)]
		public double CustomHeight { get; set; }

		public List<Include> Includes { get; set; } = new List<Include>();

		/// <summary>
		/// The element name decides the item subclass. Items sit directly under Canvas with no
		/// wrapper, and document order is kept.
		/// </summary>
		[XmlElement("Image", typeof(ImageItem))]
		[XmlElement("Led", typeof(LedItem))]
		[XmlElement("Line", typeof(LineItem))]
		[XmlElement("TextBlock", typeof(TextItem))]
		[XmlElement("Parameter", typeof(ParameterItem))]
		[XmlElement("Grid", typeof(GridItem))]
		public List<BaseItem> Items { get; set; } = new List<BaseItem>();

		public List<SupportedDevice> Devices { get; set; } = new List<SupportedDevice>();
	}

	[Serializable]
	public abstract class BaseItem
	{
		[XmlAttribute("Name")]
		[DefaultValue("")]
		public string Name { get; set; } = "";

		/// <summary>
		/// A C# name cannot contain a dot, so the XML attribute name "Grid.Column" is given
		/// explicitly. This also holds for the Row and Span attributes.
		/// </summary>
		[XmlAttribute("Grid.Column")]
		[DefaultValue(0)]
		public int Grid_Column { get; set; }

		[XmlAttribute("Grid.Row")]
		[DefaultValue(0)]
		public int Grid_Row { get; set; }

		/// <summary>
		/// Checks only the first ToolTip entry, whatever its language. A null or empty list passes
		/// "" to ContainsLua.
		/// </summary>
		[XmlIgnore]
		public bool IsToolTipLua => LuaUtils.ContainsLua(ToolTip?.FirstOrDefault()?.Value ?? "");

		/// <summary>
		/// Spans default to 1, not 0, and a value of 1 is not written.
		/// </summary>
		[XmlAttribute("Grid.ColumnSpan")]
		[DefaultValue(1)]
		public int Grid_ColumnSpan { get; set; } = 1;

		[XmlAttribute("Grid.RowSpan")]
		[DefaultValue(1)]
		public int Grid_RowSpan { get; set; } = 1;

		/// <summary>
		/// One ToolTip element per language, each a Text with its own LanguageCode.
		/// </summary>
		[XmlElement(nameof(ToolTip), Type = typeof(Text))]
		public List<Text> ToolTip { get; set; } = new List<Text>();

		[XmlElement(nameof(HorizontalAlignment))]
		[DefaultValue(HorizontalAlignment.Center)]
		public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;

		/// <summary>
		/// Always initialized, so a new item has a Position of "0","0" rather than null.
		/// </summary>
		[XmlElement(nameof(Position))]
		public Position Position { get; set; } = new Position();

		/// <summary>
		/// Each Var element maps to a Variable. Its Parameter attribute has no DefaultValue, so it
		/// is written even when empty.
		/// </summary>
		[XmlElement("Var")]
		public List<Variable> Vars { get; set; } = new List<Variable>();

		[XmlIgnore]
		public bool IsIsVisibleLua => LuaUtils.ContainsLua(IsVisible);
		/// <summary>
		/// Stored as a string, not a bool, so it can hold Lua. The default "true" is omitted on
		/// save.
		/// </summary>
		[XmlElement(nameof(IsVisible))]
		[DefaultValue("true")]
		public string IsVisible { get; set; } = "true";

		[XmlIgnore]
		public bool IsEnabledLua => LuaUtils.ContainsLua(IsEnabled);
		[XmlElement(nameof(IsEnabled))]
		[DefaultValue("true")]
		public string IsEnabled { get; set; } = "true";
	}

	[Serializable]
	public class LedItem : BaseItem
	{
		[XmlIgnore]
		public bool IsIsSquareLua => LuaUtils.ContainsLua(IsSquare);
		/// <summary>
		/// Like the other string flags, "false" is the default and is not written. Any other text
		/// is stored verbatim.
		/// </summary>
		[XmlElement(nameof(IsSquare))]
		[DefaultValue("false")]
		public string IsSquare { get; set; } = "false";

		[XmlElement(nameof(OnColour))]
		[DefaultValue("")]
		public string OnColour { get; set; } = "";
		[XmlIgnore]
		public bool IsOnColourLua => LuaUtils.ContainsLua(OnColour);

		[XmlElement(nameof(OffColour))]
		[DefaultValue("")]
		public string OffColour { get; set; } = "";
		[XmlIgnore]
		public bool IsOffColourLua => LuaUtils.ContainsLua(OffColour);

		[XmlElement(nameof(OnValue))]
		[DefaultValue("false")]
		public string OnValue { get; set; } = "false";
		[XmlIgnore]
		public bool IsOnValueLua => LuaUtils.ContainsLua(OnValue);

		/// <summary>
		/// Has no initializer, so it is null until set or read. A null Size writes no element.
		/// </summary>
		[XmlElement(nameof(Size))]
		public Size Size { get; set; }
	}



	[Serializable]
	public class ImageItem : BaseItem
	{
		/// <summary>
		/// An empty Src is omitted on save.
		/// </summary>
		[XmlElement(nameof(Src))]
		[DefaultValue("")]
		public string Src { get; set; } = "";

		[XmlElement(nameof(Size))]
		public Size Size { get; set; }
	}

	[Serializable]
	public class ParameterItem : BaseItem
	{
		/// <summary>
		/// Font and FontSize are attributes on the Parameter element, while the colours are child
		/// elements.
		/// </summary>
		[XmlAttribute("Font")]
		[DefaultValue("")]
		public string Font { get; set; } = "";
		[XmlIgnore]
		public bool IsFontLua => LuaUtils.ContainsLua(Font);

		/// <summary>
		/// FontSize is a string, not a number, so it can carry Lua. "12.0" is both the initializer
		/// and the omitted default.
		/// </summary>
		[XmlAttribute("FontSize")]
		[DefaultValue("12.0")]
		public string FontSize { get; set; } = "12.0";
		[XmlIgnore]
		public bool IsFontSizeLua => LuaUtils.ContainsLua(FontSize);

		[XmlElement(nameof(Foreground))]
		[DefaultValue("")]
		public string Foreground { get; set; } = "";
		[XmlIgnore]
		public bool IsForegroundLua => LuaUtils.ContainsLua(Foreground);

		[XmlElement(nameof(Background))]
		[DefaultValue("")]
		public string Background { get; set; } = "";
		[XmlIgnore]
		public bool IsBackgroundLua => LuaUtils.ContainsLua(Background);

		[XmlElement(nameof(Size))]
		public Size Size { get; set; }
	}

	[Serializable]
	public class TextItem : BaseItem
	{
		[XmlAttribute("Font")]
		[DefaultValue("")]
		public string Font { get; set; } = "";
		[XmlIgnore]
		public bool IsFontLua => LuaUtils.ContainsLua(Font);

		[XmlAttribute("FontSize")]
		[DefaultValue("12.0")]
		public string FontSize { get; set; } = "12.0";
		[XmlIgnore]
		public bool IsFontSizeLua => LuaUtils.ContainsLua(FontSize);

		/// <summary>
		/// Text entries are localized like ToolTip.
		/// </summary>
		[XmlElement(nameof(Text), Type = typeof(Text))]
		public List<Text> Text { get; set; } = new List<Text>();
		/// <summary>
		/// As with ToolTip, only the first entry decides this flag. An empty list checks "".
		/// </summary>
		[XmlIgnore]
		public bool IsTextLua => LuaUtils.ContainsLua(Text?.FirstOrDefault()?.Value ?? "");

		[XmlElement(nameof(Foreground))]
		[DefaultValue("")]
		public string Foreground { get; set; } = "";
		[XmlIgnore]
		public bool IsForegroundLua => LuaUtils.ContainsLua(Foreground);

		[XmlElement(nameof(Background))]
		[DefaultValue("")]
		public string Background { get; set; } = "";
		[XmlIgnore]
		public bool IsBackgroundLua => LuaUtils.ContainsLua(Background);

		[XmlElement(nameof(Italic))]
		[DefaultValue("false")]
		public string Italic { get; set; } = "false";
		[XmlIgnore]
		public bool IsItalicLua => LuaUtils.ContainsLua(Italic);

		[XmlElement(nameof(Underlined))]
		[DefaultValue("false")]
		public string Underlined { get; set; } = "false";
		[XmlIgnore]
		public bool IsUnderlinedLua => LuaUtils.ContainsLua(Underlined);

		[XmlElement(nameof(Bold))]
		[DefaultValue("false")]
		public string Bold { get; set; } = "false";
		[XmlIgnore]
		public bool IsBoldLua => LuaUtils.ContainsLua(Bold);

		[XmlElement(nameof(Size))]
		public Size Size { get; set; }
	}

	[Serializable]
	public class GridItem : BaseItem
	{
		[XmlElement(nameof(Background))]
		[DefaultValue("")]
		public string Background { get; set; } = "";
		[XmlIgnore]
		public bool IsBackgroundLua => LuaUtils.ContainsLua(Background);

		/// <summary>
		/// No XmlElement attribute here, so the list is wrapped in a RowDefinitions element holding
		/// RowDefinition children. ColumnDefinitions works the same way.
		/// </summary>
		public List<RowDefinition> RowDefinitions { get; set; } = new List<RowDefinition>();

		public List<ColumnDefinition> ColumnDefinitions { get; set; } = new List<ColumnDefinition>();

		/// <summary>
		/// This repeats the Canvas item mapping, so a Grid element can hold any item, including
		/// another Grid.
		/// </summary>
		[XmlElement("Image", typeof(ImageItem))]
		[XmlElement("Led", typeof(LedItem))]
		[XmlElement("Line", typeof(LineItem))]
		[XmlElement("TextBlock", typeof(TextItem))]
		[XmlElement("Parameter", typeof(ParameterItem))]
		[XmlElement("Grid", typeof(GridItem))]
		public List<BaseItem> Items { get; set; } = new List<BaseItem>();

		[XmlElement(nameof(Size))]
		public Size Size { get; set; }
	}

	[Serializable]
	public class LineItem: BaseItem
	{
		/// <summary>
		/// Initialized like Position, so a new line runs from "0","0" to "0","0".
		/// </summary>
		[XmlElement(nameof(EndPosition))]
		public Position EndPosition { get; set; } = new Position();

		[XmlElement(nameof(Stroke))]
		[DefaultValue("Black")]
		public string Stroke { get; set; } = "Black";
		[XmlIgnore]
		public bool IsStrokeLua => LuaUtils.ContainsLua(Stroke);

		[XmlElement(nameof(StrokeThickness))]
		[DefaultValue("1.5")]
		public string StrokeThickness { get; set; } = "1.5";
		[XmlIgnore]
		public bool IsStrokeThicknessLua => LuaUtils.ContainsLua(StrokeThickness);
	}

	[Serializable]
	public class Position
	{
		[XmlElement("X")]
		[DefaultValue("0")]
		public string X { get; set; } = "0";
		[XmlIgnore]
		public bool IsXLua => LuaUtils.ContainsLua(X);

		[XmlElement("Y")]
		[DefaultValue("0")]
		public string Y { get; set; } = "0";
		[XmlIgnore]
		public bool IsYLua => LuaUtils.ContainsLua(Y);
	}

	[Serializable]
	public class Size
	{
		/// <summary>
		/// Width and Height are attributes of the Size element. Empty strings are not written.
		/// </summary>
		[XmlAttribute("Width")]
		[DefaultValue("")]
		public string Width { get; set; } = "";
		[XmlIgnore]
		public bool IsWidthLua => LuaUtils.ContainsLua(Width);

		[XmlAttribute("Height")]
		[DefaultValue("")]
		public string Height { get; set; } = "";
		[XmlIgnore]
		public bool IsHeightLua => LuaUtils.ContainsLua(Height);
	}

	[Serializable]
	public class Variable
	{
		[XmlAttribute("Parameter")]
		public string Parameter { get; set; } = "";

		[XmlAttribute("Name")]
		[DefaultValue("value")]
		public string Name { get; set; } = "value";

		[XmlAttribute("Value")]
		[DefaultValue("0")]
		public string Value { get; set; } = "0";

		/// <summary>
		/// No initializer, so a new Variable starts with the enum's zero value. On save it is
		/// omitted only when it equals ParamValue.Current.
		/// </summary>
		[XmlAttribute("ParamValue")]
		[DefaultValue(ParamValue.Current)]
		public ParamValue ParamValue { get; set; }
	}

	[Serializable]
	public class RowDefinition
	{
		/// <summary>
		/// "Auto" is omitted on save and restored by the initializer.
		/// </summary>
		[XmlAttribute("Height")]
		[DefaultValue("Auto")]
		public string Height { get; set; } = "Auto";
	}

	[Serializable]
	public class ColumnDefinition
	{
		[XmlAttribute("Width")]
		[DefaultValue("Auto")]
		public string Width { get; set; } = "Auto";
	}

	[Serializable]
	public class SupportedDevice
	{
		/// <summary>
		/// This is the serialized form of IdCode, written as the IdCode element. The getter formats
		/// IdCode through GetHexString with argument 4. The setter parses the text back with
		/// GetUshortFromString into the XmlIgnore IdCode property.
		/// </summary>
		[XmlElement("IdCode")]
		public string IdCodeHex { get => OptiDriveDefinitionFunctions.GetHexString(this.IdCode, 4); set => this.IdCode = OptiDriveDefinitionFunctions.GetUshortFromString(value); }

		public IdlVersionXml MinimumVersion { get; set; } = new IdlVersionXml();

		[XmlIgnore]
		public ushort IdCode { get; set; }
	}

	[Serializable]
	public class Text
	{
		/// <summary>
		/// "en" is not written and is restored on load. The element's own text becomes Value.
		/// </summary>
		[XmlAttribute("LanguageCode")]
		[DefaultValue("en")]
		public string LanguageCode { get; set; } = "en";

		[XmlText]
		public string Value { get; set; } = "";
	}
}
