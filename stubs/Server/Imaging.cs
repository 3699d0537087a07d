// Stand-in for the ordering server and the support-chat service: text and QR images (SkiaSharp, QRCoder) and placeholder art.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using QRCoder;
using SkiaSharp;

namespace StandIn.Server;

public record TextRequest(double Width, double Height, int CardDirection, int TextType, int FontSize, int FontId,
    int FillColorId, int PositionId, string Text, int RelativeCharacter, int RelativeCharacterColorId);

public record TextImage(string FileName, double WidthMm, double HeightMm, bool InRange);

public class Imaging
{
    /// <summary>Rendering scale: 10 px per mm (254 dpi). Font sizes are points: 1 pt = 25.4/72 mm.</summary>
    public const float PxPerMm = 10f;
    public const float MmPerPt = 25.4f / 72f;
    /// <summary>Printable margin on every side of the 91x55 card.</summary>
    public const double MarginMm = 3.5;
    const float LineSpacing = 1.25f;
    const float EdgeWidthEm = 0.15f;
    const string RotatedInVertical = "ー－―‐～〜…‥（）「」『』【】〔〕［］｛｝〈〉《》()[]{}<>-~_=→←";

    readonly Catalogue cat;
    readonly string outDir;
    readonly ConcurrentDictionary<int, SKTypeface> typefaces = new();
    readonly ConcurrentDictionary<(string, int), SKTypeface> fallbacks = new();

    public Imaging(Catalogue cat, string outDir) { this.cat = cat; this.outDir = outDir; }

    /// <summary>Font id → installed typeface (fonts.json Family/Bold); a family that is not installed falls back to whatever matches 'あ'.</summary>
    public SKTypeface Typeface(FontData f) => typefaces.GetOrAdd(f.Id, _ =>
    {
        var style = f.Bold ? SKFontStyle.Bold : SKFontStyle.Normal;
        return SKFontManager.Default.MatchFamily(f.Family, style)
            ?? SKFontManager.Default.MatchCharacter(null, style, null, 'あ') ?? SKTypeface.Default;
    });

    SKTypeface For(SKTypeface primary, int codepoint)
    {
        if (primary.ContainsGlyph(codepoint)) return primary;
        return fallbacks.GetOrAdd((primary.FamilyName, codepoint), k =>
            SKFontManager.Default.MatchCharacter(primary.FamilyName, primary.FontStyle, null, codepoint) ?? primary);
    }

    /// <summary>Splits text into runs that one typeface can draw (Japanese, Latin, symbols found by fallback).</summary>
    List<(SKTypeface Face, string Text)> Runs(string text, SKTypeface primary)
    {
        var runs = new List<(SKTypeface, string)>();
        foreach (var r in text.EnumerateRunes())
        {
            var tf = For(primary, r.Value);
            if (runs.Count > 0 && runs[^1].Item1 == tf) runs[^1] = (tf, runs[^1].Item2 + r.ToString());
            else runs.Add((tf, r.ToString()));
        }
        return runs;
    }

    float Measure(string text, SKTypeface primary, float size)
    {
        using var p = new SKPaint { TextSize = size };
        float w = 0;
        foreach (var (face, s) in Runs(text, primary)) { p.Typeface = face; w += p.MeasureText(s); }
        return w;
    }

    /// <summary>The top and bottom of the ink of all the lines, from the baseline.</summary>
    (float Top, float Bottom) Ink(IEnumerable<string> lines, SKTypeface primary, float size)
    {
        using var p = new SKPaint { TextSize = size };
        float top = 0, bottom = 0;
        foreach (var line in lines)
            foreach (var (face, s) in Runs(line, primary))
            {
                var b = new SKRect();
                p.Typeface = face;
                p.MeasureText(s, ref b);
                top = Math.Min(top, b.Top); bottom = Math.Max(bottom, b.Bottom);
            }
        return (top, bottom);
    }

    void Draw(SKCanvas c, string text, SKTypeface primary, float size, float x, float baseline, SKPaint[] paints)
    {
        foreach (var (face, s) in Runs(text, primary))
        {
            foreach (var p in paints) { p.Typeface = face; p.TextSize = size; c.DrawText(s, x, baseline, p); }
            paints[0].Typeface = face;
            x += paints[0].MeasureText(s);
        }
    }

    /// <summary>
    /// Renders text to a transparent PNG in the state folder.
    /// Layout: positionId 1-3 = horizontal lines aligned left/centre/right (block centred vertically in the box, or
    /// from the top when taller than the box); 4-6 = one vertical column, glyphs top to bottom in 1 em cells
    /// (brackets, dashes and long vowel marks turned 90°), column centred horizontally and placed top/centre/bottom.
    /// textType 1 joins the text to one line (newlines dropped); 2 splits it on newlines. Edge (relativeCharacter 1) is
    /// a 0.15 em stroke in the edge colour under the fill, and adds half its width around the text.
    /// Size: a width or height of 0 (or less) is sized to the text; a given width/height is kept and text that
    /// overflows it is clipped.
    /// InRange rule: the text fits inside the box (within 0.05 mm) AND the box is no larger than the printable
    /// area, i.e. the card (91x55 mm for cardDirection 1, 55x91 mm for 2) minus 3.5 mm on every side = 84x48 or 48x84 mm.
    /// Width/Height returned in mm (box size, 2 decimals).
    /// </summary>
    public TextImage RenderText(TextRequest q)
    {
        var font = cat.Font(q.FontId);
        var fill = SKColor.Parse(cat.Color(q.FillColorId).Hex);
        var tf = Typeface(font);
        float size = q.FontSize * MmPerPt * PxPerMm;
        float edge = q.RelativeCharacter == 1 ? size * EdgeWidthEm : 0, pad = edge / 2;
        bool vertical = q.PositionId >= 4;
        string text = q.Text.Replace("\r\n", "\n").Replace('\r', '\n');
        var lines = q.TextType == 2 ? text.Split('\n') : new[] { text.Replace("\n", "") };

        using var metricsPaint = new SKPaint { Typeface = tf, TextSize = size };
        var m = metricsPaint.FontMetrics;
        float contentW, contentH;
        float[] widths = null;
        var chars = vertical ? lines[0].EnumerateRunes().Select(r => r.ToString()).ToList() : null;
        if (vertical) { contentW = size + 2 * pad; contentH = chars.Count * size + 2 * pad; }
        else
        {
            widths = lines.Select(l => Measure(l, tf, size)).ToArray();
            contentW = widths.Max() + 2 * pad; contentH = ((lines.Length - 1) * LineSpacing + 1) * size + 2 * pad;
        }

        double wMm = q.Width > 0 ? q.Width : Math.Round(Math.Ceiling(contentW) / PxPerMm, 2);
        double hMm = q.Height > 0 ? q.Height : Math.Round(Math.Ceiling(contentH) / PxPerMm, 2);
        float W = (float)(wMm * PxPerMm), H = (float)(hMm * PxPerMm);
        bool fits = contentW <= W + 0.5f && contentH <= H + 0.5f;
        double areaW = (q.CardDirection == 2 ? 55 : 91) - 2 * MarginMm, areaH = (q.CardDirection == 2 ? 91 : 55) - 2 * MarginMm;
        bool inRange = fits && wMm <= areaW + 1e-9 && hMm <= areaH + 1e-9;

        var key = string.Join("|", q.Width.ToString(CultureInfo.InvariantCulture), q.Height.ToString(CultureInfo.InvariantCulture), q.CardDirection,
            q.TextType, q.FontSize, q.FontId, q.FillColorId, q.PositionId, q.RelativeCharacter, q.RelativeCharacterColorId, q.Text);
        var name = "text_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..20].ToLowerInvariant() + ".png";
        var path = Path.Combine(outDir, name);
        if (!File.Exists(path))
        {
            // The ink is centred in each 1 em line or cell, so it stays inside the image.
            var ink = Ink(lines, tf, size);
            var paints = new List<SKPaint>();
            if (edge > 0)
                paints.Add(new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = edge, StrokeJoin = SKStrokeJoin.Round,
                    Color = SKColor.Parse(cat.Color(q.RelativeCharacterColorId).Hex) });
            paints.Add(new SKPaint { IsAntialias = true, Color = fill });
            var arr = paints.ToArray();
            using var bmp = new SKBitmap(Math.Max(1, (int)Math.Round(W)), Math.Max(1, (int)Math.Round(H)), SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var c = new SKCanvas(bmp))
            {
                c.Clear(SKColors.Transparent);
                if (vertical)
                {
                    float top = q.PositionId switch { 4 => 0, 5 => (H - contentH) / 2, _ => H - contentH } + pad;
                    float cx = W / 2;
                    for (int i = 0; i < chars.Count; i++)
                    {
                        float cellMid = top + i * size + size / 2;
                        float cw = Measure(chars[i], tf, size);
                        if (RotatedInVertical.Contains(chars[i]))
                        {
                            c.Save(); c.Translate(cx, cellMid); c.RotateDegrees(90);
                            Draw(c, chars[i], tf, size, -cw / 2, -(m.Ascent + m.Descent) / 2, arr);
                            c.Restore();
                        }
                        else Draw(c, chars[i], tf, size, cx - cw / 2, cellMid - (ink.Top + ink.Bottom) / 2, arr);
                    }
                }
                else
                {
                    float top = (contentH <= H ? (H - contentH) / 2 : 0) + pad;
                    float lineH = size * LineSpacing;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        float x = q.PositionId switch { 1 => pad, 2 => (W - widths[i]) / 2, _ => W - pad - widths[i] };
                        float baseline = top + i * lineH + size / 2 - (ink.Top + ink.Bottom) / 2;
                        Draw(c, lines[i], tf, size, x, baseline, arr);
                    }
                }
            }
            Save(bmp, path);
            foreach (var p in paints) p.Dispose();
        }
        return new TextImage(name, Math.Round(wMm, 2), Math.Round(hMm, 2), inRange);
    }

    /// <summary>QR code PNG (QRCoder, error correction M) sized to about sizeMm at 10 px/mm, stored in the state folder.</summary>
    public string RenderQr(string url, double sizeMm)
    {
        var name = "qr_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sizeMm.ToString(CultureInfo.InvariantCulture) + "|" + url)))[..20].ToLowerInvariant() + ".png";
        var path = Path.Combine(outDir, name);
        if (!File.Exists(path))
        {
            using var gen = new QRCodeGenerator();
            using var data = gen.CreateQrCode(url, QRCodeGenerator.ECCLevel.M);
            int ppm = Math.Max(1, (int)Math.Round(sizeMm * PxPerMm / data.ModuleMatrix.Count));
            File.WriteAllBytes(path, new PngByteQRCode(data).GetGraphic(ppm));
        }
        return name;
    }

    static void Save(SKBitmap bmp, string path)
    {
        using var img = SKImage.FromBitmap(bmp);
        using var png = img.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path + ".tmp", png.ToArray());
        File.Move(path + ".tmp", path, true);
    }

    static byte[] Png(int w, int h, Action<SKCanvas> draw)
    {
        using var bmp = new SKBitmap(Math.Max(1, w), Math.Max(1, h), SKColorType.Rgba8888, SKAlphaType.Premul);
        using (var c = new SKCanvas(bmp)) { c.Clear(SKColors.Transparent); draw(c); }
        using var img = SKImage.FromBitmap(bmp);
        using var png = img.Encode(SKEncodedImageFormat.Png, 100);
        return png.ToArray();
    }

    static SKColor Hex(string hex, string fallback) => SKColor.Parse(string.IsNullOrEmpty(hex) ? fallback : hex);

    (int W, int H) CardPx(int direction)
    {
        int a = cat.Settings.CardImageSize[0], b = cat.Settings.CardImageSize[1];
        return direction == 2 ? (b, a) : (a, b);
    }

    void Frame(SKCanvas c, int w, int h, SKColor color)
    {
        using var p = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = Math.Max(2, w / 60f), Color = color };
        float inset = (float)(MarginMm / 91 * Math.Max(w, h));
        c.DrawRect(inset, inset, w - 2 * inset, h - 2 * inset, p);
    }

    /// <summary>
    /// Placeholder art for catalogue images, at the sizes the data gives (settings.json CardImageSize / NewsImageSize /
    /// FontSampleSize, materials.json Size). Paths: design/&lt;id&gt;.png, frame/&lt;id&gt;.png, thumb/&lt;templateId&gt;_front|back.png,
    /// stamp/&lt;id&gt;.png, shape/&lt;id&gt;_&lt;colorId&gt;.png, news/&lt;topicId&gt;.png, font/&lt;fontId&gt;.png. Null when the data has no such image.
    /// </summary>
    public byte[] Placeholder(string kind, string name)
    {
        var parts = name.Split('_');
        if (!int.TryParse(parts[0], out int id)) return null;
        switch (kind)
        {
            case "design":
            {
                var d = cat.BaseDesign(id); if (d == null) return null;
                var (w, h) = CardPx(d.Direction);
                return Png(w, h, c => c.Clear(Hex(d.Fill, "#FFFFFF")));
            }
            case "frame":
            {
                var d = cat.FrameDesign(id); if (d == null) return null;
                var (w, h) = CardPx(d.Direction);
                return Png(w, h, c => Frame(c, w, h, Hex(d.Fill, "#000000")));
            }
            case "thumb":
            {
                var t = cat.Cards.Templates.FirstOrDefault(x => x.Id == id);
                var side = parts.Length > 1 && parts[1] == "back" ? t?.BackTemplate : t?.FrontTemplate;
                if (side == null) return null;
                var (w, h) = CardPx(side.CardDirection);
                return Png(w, h, c =>
                {
                    c.Clear(Hex(cat.BaseDesign(side.BaseDesignId)?.Fill, "#FFFFFF"));
                    var frame = cat.FrameDesign(side.FrameDesignId);
                    if (frame != null) Frame(c, w, h, Hex(frame.Fill, "#000000"));
                    float s = w / (side.CardDirection == 2 ? 55f : 91f);
                    using var p = new SKPaint { Color = new SKColor(0, 0, 0, 40) };
                    foreach (var i in side.TemplateItems) c.DrawRect((float)i.X * s, (float)i.Y * s, (float)i.Width * s, (float)i.Height * s, p);
                });
            }
            case "stamp":
            {
                var st = cat.AllStamps.FirstOrDefault(x => x.StampId == id); if (st == null) return null;
                return Png(st.Size[0], st.Size[1], c =>
                {
                    using var p = new SKPaint { IsAntialias = true, Color = Hex(st.Fill, "#999999") };
                    c.DrawOval(st.Size[0] / 2f, st.Size[1] / 2f, st.Size[0] / 2f, st.Size[1] / 2f, p);
                });
            }
            case "shape":
            {
                var sh = cat.AllShapes.FirstOrDefault(x => x.ShapeId == id);
                if (sh == null || parts.Length < 2 || !int.TryParse(parts[1], out int colorId) || !sh.Colors.Contains(colorId)) return null;
                var color = cat.Color(colorId); if (color == null) return null;
                return Png(sh.Size[0], sh.Size[1], c =>
                {
                    using var p = new SKPaint { IsAntialias = true, Color = SKColor.Parse(color.Hex) };
                    if (sh.Kind == "circle") c.DrawOval(sh.Size[0] / 2f, sh.Size[1] / 2f, sh.Size[0] / 2f, sh.Size[1] / 2f, p);
                    else c.DrawRect(0, 0, sh.Size[0], sh.Size[1], p);
                });
            }
            case "news":
            {
                var n = cat.News.FirstOrDefault(x => x.TopicId == id); if (n == null) return null;
                var fill = n.CategoryId switch { 1 => "#BEEDE5", 2 => "#FFE1E4", _ => "#E1E9F0" };
                return Png(cat.Settings.NewsImageSize[0], cat.Settings.NewsImageSize[1], c => c.Clear(SKColor.Parse(fill)));
            }
            case "font":
            {
                var f = cat.Font(id); if (f == null) return null;
                int w = cat.Settings.FontSampleSize[0], h = cat.Settings.FontSampleSize[1];
                var tf = Typeface(f);
                return Png(w, h, c =>
                {
                    var paints = new[] { new SKPaint { IsAntialias = true, Color = SKColors.Black } };
                    float size = h * 0.5f;
                    string sample = f.Name + " あア亜";
                    while (size > 6 && Measure(sample, tf, size) > w - 8) size -= 1;
                    Draw(c, sample, tf, size, 4, h / 2f + size * 0.35f, paints);
                    paints[0].Dispose();
                });
            }
        }
        return null;
    }
}
