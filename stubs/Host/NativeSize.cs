// Stands in for the measuring that the Xamarin.Forms Android renderers do (GetDesiredSize of
// TextView, Button, EditText, ImageView, ...): an estimate in dp from the text, font size and
// padding, so that layouts give every view a Width and Height.
using System;
using System.IO;
using Xamarin.Forms;

namespace StandIn.Host
{
    /// <summary>
    /// Estimates a size request for each kind of view: text views from a width per character times
    /// the font size, with wrapping; input fields from a line height based on font size; images
    /// from the pixel size of an existing file given by a rooted path; fixed sizes for toggles and
    /// indicators; and the constraint or a fallback for web and list views. Every kind but Label is
    /// then clipped to any finite constraint. Android measures real glyph metrics and drawables
    /// instead, so these sizes only approximate a device.
    /// </summary>
    internal static class NativeSize
    {
        public static SizeRequest Measure(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Size size;
            switch (view)
            {
                case Label label:
                    size = Text(LabelText(label), label.FontSize, widthConstraint, label.Padding,
                        label.LineBreakMode, label.MaxLines);
                    return new SizeRequest(size, new Size(Math.Min(size.Width, label.FontSize), size.Height));
                case Button button:
                    {
                        var padding = button.Padding;
                        if (padding == new Thickness(0)) padding = new Thickness(16, 10);
                        size = Text(button.Text, button.FontSize, widthConstraint, padding, LineBreakMode.NoWrap, -1);
                        if (button.ImageSource != null) size.Width += 24 + button.ContentLayout.Spacing;
                        size = new Size(Math.Max(size.Width, 64), Math.Max(size.Height, 48));
                        break;
                    }
                case Entry entry:
                    size = Field(entry.FontSize, widthConstraint, 1);
                    break;
                case Editor editor:
                    size = Field(editor.FontSize, widthConstraint, 3);
                    break;
                case SearchBar searchBar:
                    size = Field(searchBar.FontSize, widthConstraint, 1);
                    break;
                case Picker picker:
                    size = Field(picker.FontSize, widthConstraint, 1);
                    break;
                case DatePicker datePicker:
                    size = Field(datePicker.FontSize, widthConstraint, 1);
                    break;
                case TimePicker timePicker:
                    size = Field(timePicker.FontSize, widthConstraint, 1);
                    break;
                case Image image:
                    size = ImageSize(image.Source);
                    break;
                case Xamarin.Forms.ImageButton imageButton:
                    size = ImageSize(imageButton.Source);
                    break;
                case Switch _:
                    size = new Size(51, 31);
                    break;
                case CheckBox _:
                    size = new Size(32, 32);
                    break;
                case ActivityIndicator _:
                    size = new Size(40, 40);
                    break;
                case ProgressBar _:
                    size = new Size(Finite(widthConstraint, 100), 4);
                    break;
                case Slider _:
                    size = new Size(Finite(widthConstraint, 100), 40);
                    break;
                case Stepper _:
                    size = new Size(100, 40);
                    break;
                case WebView _:
                case ListView _:
                case ItemsView _:
                    size = new Size(Finite(widthConstraint, 40), Finite(heightConstraint, 40));
                    break;
                default:
                    size = new Size(40, 40);
                    break;
            }
            size = new Size(Clamp(size.Width, widthConstraint), Clamp(size.Height, heightConstraint));
            return new SizeRequest(size, size);
        }

        private static double Finite(double constraint, double fallback)
            => double.IsInfinity(constraint) || double.IsNaN(constraint) ? fallback : constraint;

        private static double Clamp(double value, double constraint)
            => double.IsInfinity(constraint) || double.IsNaN(constraint) ? value : Math.Min(value, constraint);

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null) return label.FormattedText.ToString();
            return label.Text;
        }

        /// <summary>One field row: the whole width when there is one, else 200 dp.</summary>
        private static Size Field(double fontSize, double widthConstraint, int lines)
            => new Size(Finite(widthConstraint, 200), Math.Ceiling(fontSize * 1.2 * lines + 24));

        /// <summary>Text laid out in lines: wide (CJK) characters one em, others 0.55 em.</summary>
        private static Size Text(string text, double fontSize, double widthConstraint, Thickness padding,
            LineBreakMode mode, int maxLines)
        {
            if (fontSize <= 0) fontSize = 14;
            double lineHeight = Math.Ceiling(fontSize * 1.2);
            double available = double.IsInfinity(widthConstraint) || double.IsNaN(widthConstraint)
                ? double.PositiveInfinity
                : Math.Max(0, widthConstraint - padding.HorizontalThickness);
            bool wrap = mode == LineBreakMode.WordWrap || mode == LineBreakMode.CharacterWrap;
            double widest = 0;
            int lines = 0;
            foreach (var paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                double width = 0;
                int paragraphLines = 1;
                foreach (var ch in paragraph)
                {
                    double w = CharWidth(ch) * fontSize;
                    if (wrap && width + w > available && width > 0)
                    {
                        widest = Math.Max(widest, width);
                        paragraphLines++;
                        width = 0;
                    }
                    width += w;
                }
                widest = Math.Max(widest, wrap ? width : Math.Min(width, available));
                lines += paragraphLines;
            }
            if (maxLines > 0) lines = Math.Min(lines, maxLines);
            if (string.IsNullOrEmpty(text)) lines = 1;
            return new Size(Math.Ceiling(widest + padding.HorizontalThickness),
                lines * lineHeight + padding.VerticalThickness);
        }

        private static double CharWidth(char ch)
        {
            // Characters in these ranges count as one em wide and all others as 0.55 em, whatever
            // the font, while on a device each glyph has its own advance, so wrapped line counts
            // can differ from Android's.
            if (ch >= 0x1100 && (ch <= 0x115F || (ch >= 0x2E80 && ch <= 0xA4CF) || (ch >= 0xAC00 && ch <= 0xD7A3)
                || (ch >= 0xF900 && ch <= 0xFAFF) || (ch >= 0xFE30 && ch <= 0xFE4F) || (ch >= 0xFF00 && ch <= 0xFF60)
                || (ch >= 0xFFE0 && ch <= 0xFFE6)))
                return 1.0;
            return 0.55;
        }

        /// <summary>A file on disk gives its pixel size (as dp, as BitmapFactory without a density
        /// does); anything else, not yet loaded or an app resource, 40×40.</summary>
        private static Size ImageSize(ImageSource source)
        {
            try
            {
                if (source is FileImageSource file && !string.IsNullOrEmpty(file.File) && Path.IsPathRooted(file.File)
                    && File.Exists(file.File))
                {
                    using (var codec = SkiaSharp.SKCodec.Create(file.File))
                    {
                        if (codec != null) return new Size(codec.Info.Width, codec.Info.Height);
                    }
                }
            }
            catch (Exception)
            {
            }
            return new Size(40, 40);
        }
    }
}
