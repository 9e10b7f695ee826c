/*
 * A WPF Image whose Source comes from ImagePath. A path ending in .xaml is parsed from an embedded
 * resource of the icons assembly into a DrawingImage, built from the Path shapes of a Canvas. Any
 * other path is loaded as a bitmap from the site of origin. Both kinds are cached in static
 * MemoryCaches shared by all instances and keyed by the lowercased path. Vector images can be
 * repainted with DefaultColor, which hover swaps for MouseEnterColor. When the control is
 * disabled, DisabledMode picks between halving the opacity and greying the image.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using TelroVo.Kleos.Outlook.View.Helpers;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    public class VectorImage : Image
    {
        /// <summary>
        /// Holds DefaultColor as it was on mouse enter, so that mouse leave can put it back.
        /// </summary>
        private Brush _colorBeforeMouseEnter;
        /// <summary>
        /// An unpainted copy of the image last handed to OverrideImageBrush while it was not yet
        /// the Source. A null brush restores the image's own colours from it.
        /// </summary>
        private DrawingImage _originalImage;

        /// <summary>
        /// The default is Ghosted. A change re-applies the disabled effect at once.
        /// </summary>
        public static readonly DependencyProperty DisabledModeProperty = DependencyProperty.Register(
            "DisabledMode",
            typeof(ImageDisabledModeEnum),
            typeof(VectorImage),
            new UIPropertyMetadata(ImageDisabledModeEnum.Ghosted, OnDisabledModePropertyChanged));

        /// <summary>
        /// Setting ImagePath triggers the loading of Source.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register(
            "ImagePath", 
            typeof(string),
            typeof(VectorImage),
            new PropertyMetadata(null, OnImagePathChanged));

        /// <summary>
        /// No default value is given, so it is null and a vector image keeps its own fill colours
        /// until a brush is set.
        /// </summary>
        public static readonly DependencyProperty DefaultColorProperty = DependencyProperty.Register(
            "DefaultColor",
            typeof(Brush),
            typeof(VectorImage),
            new PropertyMetadata(OnDefaultColorChanged));

        /// <summary>
        /// It has no change callback and is read only when the mouse enters or leaves.
        /// </summary>
        public static readonly DependencyProperty MouseEnterColorProperty = DependencyProperty.Register(
            "MouseEnterColor",
            typeof(Brush),
            typeof(VectorImage));

        /// <summary>
        /// Static, so every VectorImage shares one cache and a loaded icon is parsed only once per
        /// process.
        /// </summary>
        private static MemoryCache VectorImageCache { get; set; }
        private static MemoryCache RasterImageCache { get; set; }

        /// <summary>
        /// This property allows setting the name of the assembly from where to load the assembly from.
        /// This could be set when initializing the plugin to load the assembly from different project.
        /// </summary>
        public static string IconsAssemblyName { get; set; }

        /// <summary>
        /// Default source type is Empty
        /// </summary>
        public VectorImage()
        {
            // Aligns rendering to device pixels so icon edges stay sharp.
            SnapsToDevicePixels = true;
        }

        /// <summary>
        /// Overriding the IsEnabled metadata makes each enable or disable of this type call
        /// OnIsEnabledPropertyChanged.
        /// </summary>
        static VectorImage()
        {
            VectorImageCache = new MemoryCache("VectorImageCache");
            RasterImageCache = new MemoryCache("RasterImageCache");
            IconsAssemblyName = "TelroVo.Kleos.Outlook.Icons";

            IsEnabledProperty.OverrideMetadata(typeof(VectorImage),
                new FrameworkPropertyMetadata(
                    true,
                    OnIsEnabledPropertyChanged));
        }

        /// <summary>
        /// Any other kind of ImageSource throws NotSupportedException. Since ApplyDisabledEffect
        /// reads this property, such a Source throws when IsEnabled or DisabledMode changes.
        /// </summary>
        public ImageSourceTypeEnum SourceType
        {
            get
            {
                if (Source == null)
                    return ImageSourceTypeEnum.Empty;
                if (Source is BitmapSource)
                    return ImageSourceTypeEnum.Bitmap;
                if (Source is DrawingImage)
                    return ImageSourceTypeEnum.Vector;
                throw new NotSupportedException("Unsupported source. Please check.");
            }
        }

        /// <summary>
        /// The opacity in use before ghosting, restored on enable. For example, an opacity of 0.8
        /// becomes 0.5 on disable and 0.8 again on enable.
        /// </summary>
        private double _previousOpacity = 1;
        private static void OnIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var image = source as VectorImage;

            if (image == null)
                return;

            // NewValue arrives boxed as object, so it is converted back to bool.
            var isEnabled = Convert.ToBoolean(args.NewValue);

            ApplyDisabledEffect(image, isEnabled);
        }

        private static void ApplyDisabledEffect(VectorImage image, bool isEnabled)
        {
            // With no Source there is nothing to style, and the opacity is left unsaved.
            if (image.SourceType == ImageSourceTypeEnum.Empty)
                return;

            switch (image.DisabledMode)
            {
                case ImageDisabledModeEnum.Ghosted:
                    if (!isEnabled)
                    {
                        image._previousOpacity = image.Opacity;
                        image.Opacity = 0.5;
                    }
                    else
                        image.Opacity = image._previousOpacity;
                    break;
                // Greying takes a different path for bitmaps and for vectors.
                case ImageDisabledModeEnum.Grayed:
                    if (image.SourceType == ImageSourceTypeEnum.Bitmap)
                        BitmapGrayed(image, isEnabled);
                    if (image.SourceType == ImageSourceTypeEnum.Vector)
                        VectorGrayed(image, isEnabled);
                    break;
            }
        }

        /// <summary>
        /// On enable a null DefaultColor reaches OverrideImageBrush as null. Since the image is the
        /// Source, this restores the colours saved in _originalImage.
        /// </summary>
        private static void VectorGrayed(VectorImage image, bool isEnabled)
        {
            image.OverrideImageBrush(image.Source as DrawingImage, isEnabled ? image.DefaultColor : Brushes.DimGray);
        }

        /// <summary>
        /// Gray32Float has no alpha channel, so on disable the original bitmap becomes the
        /// OpacityMask to keep transparent pixels clear. On enable the converted bitmap is
        /// unwrapped to its source and the mask is cleared.
        /// </summary>
        private static void BitmapGrayed(VectorImage image, bool isEnabled)
        {
            if (isEnabled)
            {
                var convertedBitmap = image.Source as FormatConvertedBitmap;
                if (convertedBitmap != null)
                    image.Source = convertedBitmap.Source;
                image.OpacityMask = null;
            }
            else
            {
                BitmapSource srcBitmap = null;

                if (image.Source is BitmapSource)
                    srcBitmap = (BitmapSource)image.Source;
                else
                    srcBitmap = new BitmapImage(new Uri(image.Source.ToString()));

                image.OpacityMask = new ImageBrush(srcBitmap);

                image.Source = new FormatConvertedBitmap(srcBitmap, PixelFormats.Gray32Float, null, 0);
            }
        }

        public ImageDisabledModeEnum DisabledMode
        {
            get { return (ImageDisabledModeEnum)GetValue(DisabledModeProperty); }
            set { SetValue(DisabledModeProperty, value); }
        }

        /// <summary>
        /// The IsEnabled value is coerced again, and the effect of the new mode is applied to the
        /// current enabled state.
        /// </summary>
        private static void OnDisabledModePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var image = source as VectorImage;

            if (image == null)
                return;

            image.CoerceValue(IsEnabledProperty);
            ApplyDisabledEffect(image, image.IsEnabled);
        }

        public string ImagePath
        {
            get { return GetValue(ImagePathProperty) as string; }
            set { SetValue(ImagePathProperty, value); }
        }

        private static void OnImagePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = d as VectorImage;

            if (image == null)
                return;

            var path = e.NewValue as string;
            // Recorded before Source is replaced, for the decision on re-applying the disabled
            // effect below.
            var hadSource = image.Source != null;

            // An empty or null path clears the image.
            if (string.IsNullOrEmpty(path))
            {
                image.Source = null;
            }
            else
            {
                // The extension check ignores case, so both "Save.XAML" and "save.xaml" load as
                // vector images.
                if (path.ToLower().EndsWith(".xaml"))
                {
                    var drawingImage = LoadFromAssembly(path);

                    // When the resource is missing, LoadFromAssembly returns null and the previous
                    // Source stays in place.
                    if (drawingImage != null)
                    {
                        //Copy attributtes
                        image.OverrideImageBrush(drawingImage, image.DefaultColor);
                        // Source is assigned only after OverrideImageBrush. While drawingImage is
                        // not yet the Source, that call keeps an unpainted clone of it in
                        // _originalImage.
                        image.Source = drawingImage;
                    }
                }
                else
                {
                    // Bitmaps are taken from the cache as shared frozen instances and are not
                    // cloned.
                    image.Source = LoadFromPath(path);
                }

                // A freshly loaded Source carries no grey style, so the style is applied again if the
                // control is already disabled. A ghost is the control's own opacity and stays, unless
                // there was no Source to ghost yet.
                if (!image.IsEnabled && (!hadSource || image.DisabledMode != ImageDisabledModeEnum.Ghosted))
                {
                    ApplyDisabledEffect(image, image.IsEnabled);
                }
            }
        }

        private static DrawingImage LoadFromAssembly(string key)
        {
            // Example: ImagePath "Ribbon.Save.xaml" gives the key "ribbon.save.xaml" and the
            // resource "TelroVo.Kleos.Outlook.Icons.ribbon.save.xaml". Embedded names therefore
            // need to be lowercase after the assembly prefix.
            key = key.ToLower();

            // On a miss the MemoryCache indexer gives null, which starts the load.
            DrawingImage result = VectorImageCache[key] as DrawingImage;

            if (result == null)
            {
                // Assembly.Load runs on each miss and throws if the icons assembly cannot be
                // found.
                var assembly = Assembly.Load(IconsAssemblyName);
                var resourceName = string.Format("{0}.{1}", IconsAssemblyName, key);

                // A missing resource is checked for first, so it is traced and gives null instead
                // of an exception.
                if (assembly.GetManifestResourceInfo(resourceName) == null)
                {
                    System.Diagnostics.Trace.TraceError("Vector image not found: " + key);

                    return null;
                }

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    // The root of the XAML may itself be the Canvas, or the Canvas is looked up
                    // beneath the root with FindChild.
                    var dependencyObj = (DependencyObject)XamlReader.Load(stream);
                    Canvas canvas = dependencyObj as Canvas ?? dependencyObj.FindChild<Canvas>();

                    var drawingGroup = new DrawingGroup();
                    result = new DrawingImage(drawingGroup);

                    // Only Path children become drawings, and other shapes are ignored. Their
                    // order is kept, so later paths draw over earlier ones.
                    foreach (var xamlElement in canvas.Children.OfType<System.Windows.Shapes.Path>())
                    {
                        var drawing = new GeometryDrawing()
                        {
                            Geometry = xamlElement.Data,
                            Brush = xamlElement.Fill
                        };

                        // take transform of the original xaml and apply it to geometry
                        if (xamlElement.Data.Transform.Value.IsIdentity && xamlElement.RenderTransform != null)
                        {
                            Geometry g = xamlElement.Data.Clone();
                            g.Transform = xamlElement.RenderTransform;
                            drawing.Geometry = g;
                        }

                        drawingGroup.Children.Add(drawing);
                    }
                }
            }

            // The cache holds the unpainted master. It is added only when absent, so a concurrent
            // load does not replace an entry.
            if (!VectorImageCache.Contains(key))
                VectorImageCache[key] = result;

            // A clone is returned because OverrideImageBrush changes brushes in place. Without it,
            // recolouring one control would repaint the cached master and every other control
            // using that icon.
            return result.Clone();
        }

        private static BitmapImage LoadFromPath(string path)
        {
            // The lowercased path is both the cache key and the part of the URI.
            path = path.ToLower();

            BitmapImage bitmapImage = RasterImageCache[path] as BitmapImage;

            if (bitmapImage == null)
            {
                // Create source
                var siteOriginPath = string.Format(@"pack://siteoforigin:,,,/{0}", path);
                // A pack siteoforigin URI resolves the path relative to the folder the application
                // was started from.
                var uri = new Uri(siteOriginPath);
                bitmapImage = new BitmapImage();
                // OnLoad reads the whole image at EndInit, so the file is not held open
                // afterwards.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.BeginInit();
                bitmapImage.UriSource = uri;
                bitmapImage.EndInit();

                // Freezing makes the bitmap immutable, so the single cached instance can be used
                // by every control.
                if (bitmapImage.CanFreeze)
                    bitmapImage.Freeze();
            }

            if (!RasterImageCache.Contains(path))
                RasterImageCache[path] = bitmapImage;

            return bitmapImage;
        }

        public Brush DefaultColor
        {
            get { return (Brush)GetValue(DefaultColorProperty); }
            set { SetValue(DefaultColorProperty, value); }
        }

        /// <summary>
        /// Only vector sources are repainted, and a bitmap ignores DefaultColor. A null new value
        /// restores the image's own colours.
        /// </summary>
        private static void OnDefaultColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = d as VectorImage;

            if (image == null)
                return;

            if (image.SourceType != ImageSourceTypeEnum.Vector)
                return;

            image.OverrideImageBrush(image.Source as DrawingImage, e.NewValue as Brush);
        }

        public Brush MouseEnterColor
        {
            get { return (Brush)GetValue(MouseEnterColorProperty); }
            set { SetValue(MouseEnterColorProperty, value); }
        }

        /// <summary>
        /// Applies the brush to the drawing image, either to a single geometry drawing or to each geometry drawing of a drawing group.
        /// </summary>
        private void OverrideImageBrush(DrawingImage image, Brush brush)
        {
            // A newly loaded image is kept unpainted; a null brush gives the shown image back its
            // own colours.
            if (image != Source)
                _originalImage = image?.Clone();

            // The restore applies only to the image currently shown. A clone is assigned, so
            // _originalImage stays unpainted for later restores.
            if (brush == null)
            {
                if (image != null && image == Source && _originalImage != null)
                    Source = _originalImage.Clone();
            }
            else if (image != null && brush != null)
            {
                // The brush is written into the drawing in place. Since that drawing belongs to
                // the shown Source, the change appears without Source being reassigned.
                if (image.Drawing is GeometryDrawing)
                {
                    (image.Drawing as GeometryDrawing).Brush = brush;
                }
                else if (image.Drawing is DrawingGroup)
                {
                    // Each child is cast to GeometryDrawing. LoadFromAssembly builds groups of
                    // GeometryDrawing only, so the cast holds for the images it loads.
                    foreach (GeometryDrawing geometryDrawing in (image.Drawing as DrawingGroup).Children)
                        geometryDrawing.Brush = brush;
                }
            }
        }

        /// <summary>
        /// For example, with DefaultColor Blue and MouseEnterColor Red, Blue is saved here and Red
        /// is set, which repaints the vector through OnDefaultColorChanged.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            if (MouseEnterColor != null)
            {
                this._colorBeforeMouseEnter = DefaultColor;
                DefaultColor = MouseEnterColor;
            }

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// This puts back the colour saved on enter. If that colour was null, the vector returns to
        /// its own colours.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (MouseEnterColor != null)
                DefaultColor = _colorBeforeMouseEnter;

            base.OnMouseLeave(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            SnapsToDevicePixels = true;
        }
    }
}
