/*
 * Shows an image described by an ImageItem, loading Src relative to the images folder. A file
 * ending in "xaml" is merged in as a resource dictionary, and its entry keyed by the file name
 * without extension becomes the image source through a style. Any other file is loaded as a
 * bitmap. Size, tooltip and visibility come from the ViewHelper, Update only delegates to
 * ViewHelper.UpdateGeneric, and the control has no children.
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
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class DecorativeImage : Image, ILayoutViewControl
    {
        private readonly ImageItem _item;
        private readonly string _imagesPath;

        public DecorativeImage(ILuaService luaService, ImageItem item, string imagesPath)
        {
            _item = item;
            _imagesPath = imagesPath;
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

            this.VerticalAlignment = VerticalAlignment.Stretch;

            // A null or empty Src throws during construction, so the layout containing this image
            // cannot be built.
            if (string.IsNullOrEmpty(_item.Src))
            {
                throw new ArgumentNullException("Src", "Image source cannot be null!");
            }

            var uri = new Uri("file:///" + Path.Combine(_imagesPath, _item.Src));

            // EndsWith here is case-sensitive, so "shape.XAML" is not matched and is loaded as a
            // bitmap instead.
            if (_item.Src.EndsWith("xaml"))
            {
                // custom XAML Layout
                var resource = new ResourceDictionary() { Source = uri };
                this.Resources.MergedDictionaries.Add(resource);

                var style = new Style(typeof(Image));
                // The resource key is the file name without extension, so "icons/arrow.xaml" needs
                // an entry keyed "arrow". FindResource throws if no such key exists in the merged
                // dictionary.
                style.Setters.Add(new Setter(SourceProperty, this.FindResource(Path.GetFileNameWithoutExtension(_item.Src))));
                this.Style = style;
            }
            else
            {
                // Standard image source, bitmap
                var img = new BitmapImage(uri);
                this.Source = img;
            }

            if (_item.Size != null)
            {
                this.ViewHelper.SetDimension(_item, _item.Size, this);
            }

            this.ViewHelper.AddToolTip(_item, this);
            this.ViewHelper.SetVisibility(_item, this);
        }

        public void Update(VariableLink link)
        {
            // placeholder, if we need to do anything to update the variables
            // but currently all work is done in the viewhelper (done in the initialiseFromItem)

            this.ViewHelper.UpdateGeneric(link, this);
        }

        public HighPrecisionPoint Position { get; set; }

        /// <summary>
        /// This returns null rather than an empty list, so callers walking children must check for
        /// null.
        /// </summary>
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
