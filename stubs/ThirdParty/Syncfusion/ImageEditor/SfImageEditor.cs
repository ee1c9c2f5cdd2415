// Stand-in for Syncfusion.Maui.ImageEditor: SfImageEditor, an image with pen annotations drawn over it. The image is decoded
// with SkiaSharp once the editor is on screen (after the work that set Source), then ImageLoaded is raised. AddShape(Pen)
// picks the pen; each AddPenStroke (what a drawing gesture gives, in image pixels) becomes a stroke annotation. Saving
// renders the image and its strokes to PNG. The host taps toolbar buttons with SelectToolbarItem. No save picker exists here.
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace Syncfusion.Maui.ImageEditor;

public class SfImageEditor : View
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
        propertyChanged: (b, o, n) => ((SfImageEditor)b).OnSourceChanged((ImageSource)n));

    /// <summary>
    /// AllowZoom is stored only; nothing here zooms or pans, unlike Syncfusion's editor, where
    /// pinch zoom works.
    /// </summary>
    public static readonly BindableProperty AllowZoomProperty = BindableProperty.Create(nameof(AllowZoom), typeof(bool), typeof(SfImageEditor), true);

    public static readonly BindableProperty ShowToolbarProperty = BindableProperty.Create(nameof(ShowToolbar), typeof(bool), typeof(SfImageEditor), true);

    private const string BackItemName = "Back";
    private const string PenItemName = "Pen";

    private readonly List<ImageEditorPenStroke> _strokes = new();
    private SKBitmap _image;
    private ImageEditorShapeSettings _pen;
    private string _openTool;
    private ImageEditorPenStroke _selected;
    private int _loadVersion;
    private int _lastId;

    public SfImageEditor()
    {
        var header = new ImageEditorToolbar();
        header.ToolbarItems.Add(Group("BrowseGroup", "Browse", "Undo"));
        header.ToolbarItems.Add(Group("SaveGroup", "Reset", "Save"));
        var footer = new ImageEditorToolbar();
        foreach (var name in new[] { "Crop", "Shape", "Text", PenItemName, "Effects" })
        {
            footer.ToolbarItems.Add(new ImageEditorToolbarItem { Name = name });
        }
        Toolbars = new List<ImageEditorToolbar> { header, footer };
    }

    public event EventHandler ImageLoaded;

    public event EventHandler<CancelEventArgs> BeginReset;

    public event EventHandler<ImageSavingEventArgs> ImageSaving;

    public event EventHandler<CancelEventArgs> SavePickerOpening;

    public event EventHandler<AnnotationSelectedEventArgs> AnnotationSelected;

    public event EventHandler<AnnotationUnselectedEventArgs> AnnotationUnselected;

    public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

    public ImageSource Source
    {
        get => (ImageSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public bool AllowZoom
    {
        get => (bool)GetValue(AllowZoomProperty);
        set => SetValue(AllowZoomProperty, value);
    }

    public bool ShowToolbar
    {
        get => (bool)GetValue(ShowToolbarProperty);
        set => SetValue(ShowToolbarProperty, value);
    }

    public IList<ImageEditorToolbar> Toolbars { get; }

    /// <summary>
    /// These settings are never read here, so toolbar styling has no effect.
    /// </summary>
    public ImageEditorToolbarSettings ToolbarSettings { get; } = new();

    public bool IsImageLoaded => _image != null;

    public Size ImageSize => _image == null ? Size.Zero : new Size(_image.Width, _image.Height);

    public IReadOnlyList<ImageEditorPenStroke> PenStrokes => _strokes.ToArray();

    public bool IsPenSelected => _pen != null;

    /// <summary>
    /// The shape argument is ignored: any shape arms a freehand pen, where Syncfusion draws the
    /// shape named.
    /// </summary>
    public void AddShape(AnnotationShape shape, ImageEditorShapeSettings shapeSettings = null)
    {
        Unselect();
        _pen = shapeSettings ?? new ImageEditorShapeSettings();
        _openTool = PenItemName;
    }

    public void AddPenStroke(IEnumerable<Point> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        var list = points.ToArray();
        if (list.Length == 0)
        {
            throw new ArgumentException("A stroke needs at least one point.", nameof(points));
        }
        if (_image == null)
        {
            throw new InvalidOperationException("The image editor has no image loaded to draw on.");
        }
        if (_pen == null)
        {
            throw new InvalidOperationException("No pen is picked in the image editor (AddShape(AnnotationShape.Pen) or the Pen toolbar item).");
        }
        Unselect();
        var settings = new ImageEditorShapeSettings { Id = ++_lastId, Color = _pen.Color, StrokeThickness = _pen.StrokeThickness };
        _strokes.Add(new ImageEditorPenStroke(settings, list));
    }

    public void SelectAnnotation(object id)
    {
        var stroke = _strokes.FirstOrDefault(s => Equals(s.Settings.Id, id));
        if (stroke == null || ReferenceEquals(stroke, _selected))
        {
            return;
        }
        Unselect();
        _selected = stroke;
        AnnotationSelected?.Invoke(this, new AnnotationSelectedEventArgs(stroke.Settings));
    }

    public void SelectToolbarItem(string name)
    {
        if (!ShowToolbar)
        {
            throw new InvalidOperationException("The image editor's toolbar is hidden.");
        }
        var item = name == BackItemName && _openTool != null
            ? new ImageEditorToolbarItem { Name = BackItemName }
            : FindVisibleItem(name) ?? throw new ArgumentException($"The image editor's toolbar has no visible item '{name}'.", nameof(name));
        ToolbarItemSelected?.Invoke(this, new ToolbarItemSelectedEventArgs(item));
        switch (name)
        {
            case BackItemName:
                _pen = null;
                _openTool = null;
                break;
            case PenItemName:
                AddShape(AnnotationShape.Pen, new ImageEditorShapeSettings());
                break;
            case "Undo":
                Undo();
                break;
            case "Reset":
                Reset();
                break;
            case "Save":
                Save();
                break;
            case "Browse":
                break;
            // Crop, Shape, Text and Effects only record an open tool here and disarm the pen; none
            // of them edits the image as Syncfusion's tools do.
            default:
                _pen = null;
                _openTool = name;
                break;
        }
    }

    public Task<Stream> GetImageStream()
    {
        return Task.FromResult(Encode());
    }

    public void Save()
    {
        var saving = new ImageSavingEventArgs(Encode());
        ImageSaving?.Invoke(this, saving);
        if (saving.Cancel)
        {
            return;
        }
        // This event's Cancel flag is never read, and nothing is written to storage whatever a
        // handler sets.
        SavePickerOpening?.Invoke(this, new CancelEventArgs());
    }

    private static ImageEditorToolbarGroupItem Group(string name, params string[] items)
    {
        var group = new ImageEditorToolbarGroupItem { Name = name };
        foreach (var item in items)
        {
            group.Items.Add(new ImageEditorToolbarItem { Name = item });
        }
        return group;
    }

    private ImageEditorToolbarItem FindVisibleItem(string name)
    {
        return Toolbars
            .SelectMany(t => t.ToolbarItems)
            .SelectMany(i => i is ImageEditorToolbarGroupItem group ? group.Items : new[] { i as ImageEditorToolbarItem })
            .FirstOrDefault(i => i != null && i.IsVisible && i.Name == name);
    }

    /// <summary>
    /// Only the latest pen stroke can be undone here; Syncfusion's undo also covers its other
    /// edits.
    /// </summary>
    private void Undo()
    {
        if (_strokes.Count == 0)
        {
            return;
        }
        if (ReferenceEquals(_strokes[^1], _selected))
        {
            Unselect();
        }
        _strokes.RemoveAt(_strokes.Count - 1);
    }

    private void Reset()
    {
        var args = new CancelEventArgs();
        BeginReset?.Invoke(this, args);
        if (args.Cancel)
        {
            return;
        }
        Unselect();
        _strokes.Clear();
    }

    private void Unselect()
    {
        if (_selected == null)
        {
            return;
        }
        var settings = _selected.Settings;
        _selected = null;
        AnnotationUnselected?.Invoke(this, new AnnotationUnselectedEventArgs(settings));
    }

    private void OnSourceChanged(ImageSource source)
    {
        var version = ++_loadVersion;
        Dispatcher.Dispatch(async () => await LoadAsync(source, version));
    }

    private async Task LoadAsync(ImageSource source, int version)
    {
        SKBitmap bitmap = null;
        if (source != null && !source.IsEmpty)
        {
            try
            {
                using var stream = await OpenAsync(source);
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                buffer.Position = 0;
                bitmap = SKBitmap.Decode(buffer);
                if (bitmap == null)
                {
                    Console.Error.WriteLine($"SfImageEditor: the image from {source} could not be decoded.");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"SfImageEditor: the image from {source} could not be read: {ex.Message}");
            }
        }
        if (version != _loadVersion)
        {
            bitmap?.Dispose();
            return;
        }

        Unselect();
        _strokes.Clear();
        _pen = null;
        _openTool = null;
        _image?.Dispose();
        _image = bitmap;
        if (bitmap != null)
        {
            ImageLoaded?.Invoke(this, EventArgs.Empty);
        }
    }

    private static async Task<Stream> OpenAsync(ImageSource source)
    {
        switch (source)
        {
            case FileImageSource file:
                var candidates = Path.IsPathRooted(file.File)
                    ? new[] { file.File }
                    : new[] { Path.GetFullPath(file.File), Path.Combine(AppContext.BaseDirectory, file.File) };
                var path = candidates.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("No such image file.", file.File);
                return File.OpenRead(path);
            case StreamImageSource stream:
                return await stream.Stream(CancellationToken.None) ?? throw new InvalidOperationException("The image stream is null.");
            default:
                // A URI or other source is not read here and, through the catch in LoadAsync,
                // leaves the editor empty; Syncfusion also loads images from URIs.
                throw new NotSupportedException($"{source.GetType().Name} is not supported by the image editor.");
        }
    }

    private Stream Encode()
    {
        if (_image == null)
        {
            throw new InvalidOperationException("The image editor has no image loaded.");
        }
        using var output = new SKBitmap(new SKImageInfo(_image.Width, _image.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
        using (var canvas = new SKCanvas(output))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.DrawBitmap(_image, 0, 0, new SKSamplingOptions(SKFilterMode.Nearest), null);
            foreach (var stroke in _strokes)
            {
                Draw(canvas, stroke);
            }
        }
        using var image = SKImage.FromBitmap(output);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return new MemoryStream(data.ToArray());
    }

    private static void Draw(SKCanvas canvas, ImageEditorPenStroke stroke)
    {
        var color = stroke.Settings.Color ?? Colors.Black;
        using var paint = new SKPaint
        {
            Color = new SKColor((byte)(color.Red * 255), (byte)(color.Green * 255), (byte)(color.Blue * 255), (byte)(color.Alpha * 255)),
            StrokeWidth = (float)Math.Max(stroke.Settings.StrokeThickness, 1),
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            IsAntialias = true,
        };
        var points = stroke.Points;
        if (points.Count == 1)
        {
            paint.Style = SKPaintStyle.Fill;
            canvas.DrawCircle((float)points[0].X, (float)points[0].Y, paint.StrokeWidth / 2, paint);
            return;
        }
        paint.Style = SKPaintStyle.Stroke;
        using var builder = new SKPathBuilder();
        builder.MoveTo((float)points[0].X, (float)points[0].Y);
        for (var i = 1; i < points.Count; i++)
        {
            builder.LineTo((float)points[i].X, (float)points[i].Y);
        }
        using var path = builder.Detach();
        canvas.DrawPath(path, paint);
    }
}
