// Stand-in for the ordering server and the support-chat service: the catalogue read from the JSON files in Data/.
using System.Globalization;
using System.Text.Json;

namespace StandIn.Server;

public class Settings
{
    public int PricePerSet { get; set; }
    public int OrderMaxNum { get; set; }
    public int CardsPerSet { get; set; }
    public string LatestAppVersion { get; set; }
    public string MinimumAppVersion { get; set; }
    public string AppStoreUrl { get; set; }
    public string GooglePlayUrl { get; set; }
    public int UploadExpireHours { get; set; }
    public Dictionary<int, string> Sizes { get; set; }
    public Dictionary<int, string> Lusters { get; set; }
    public List<int> FontSizes { get; set; }
    public List<string> TextAttributes { get; set; }
    public Dictionary<int, string> NewsCategories { get; set; }
    public int[] CardImageSize { get; set; }
    public int[] NewsImageSize { get; set; }
    public int[] FontSampleSize { get; set; }
    public double QrDefaultSizeMm { get; set; }
}

public class FontData { public int Id { get; set; } public string Name { get; set; } public string Family { get; set; } public bool Bold { get; set; } }
public class ColorData { public int Id { get; set; } public string Name { get; set; } public string Hex { get; set; } }
public class NewsData
{
    public int TopicId { get; set; }
    public int CategoryId { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string DateBegin { get; set; }
    public string LinkUrl { get; set; }
    public DateTime Begin => DateTime.ParseExact(DateBegin, Service.DateFormat, CultureInfo.InvariantCulture);
}
public class CategoryData { public int ID { get; set; } public string Name { get; set; } public int Priority { get; set; } public bool IsPublic { get; set; } }
public class DesignData { public int Id { get; set; } public int Direction { get; set; } public string Fill { get; set; } }
public class ItemData
{
    public int ID { get; set; }
    public int Type { get; set; }
    public string TextAttribute { get; set; }
    public int TextColorID { get; set; }
    public int TextDecorationType { get; set; } = 1;
    public int TextEdgeColorID { get; set; }
    public int FontId { get; set; }
    public int TextPositionID { get; set; }
    public double FontSize { get; set; }
    public int TextRowType { get; set; }
    public int QRCodeSize { get; set; }
    public int StampID { get; set; }
    public int ShapeID { get; set; }
    public int ShapeColorID { get; set; }
    public double Angle { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Scale { get; set; } = 1;
    public bool IsLock { get; set; }
    public bool SnsFlag { get; set; }
}
public class SideData
{
    public int ID { get; set; }
    public int Priority { get; set; }
    public int CardDirection { get; set; }
    public int BaseDesignId { get; set; }
    public int FrameDesignId { get; set; }
    public List<ItemData> TemplateItems { get; set; } = new();
}
public class TemplateData
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int CategoryId { get; set; }
    public int Priority { get; set; }
    public bool IsPublic { get; set; }
    public SideData FrontTemplate { get; set; }
    public SideData BackTemplate { get; set; }
}
public class StampData { public int StampId { get; set; } public string Name { get; set; } public int[] Size { get; set; } public string Fill { get; set; } public bool CanProtrude { get; set; } }
public class StampCategoryData { public int CategoryId { get; set; } public string Name { get; set; } public List<StampData> Stamps { get; set; } }
public class ShapeData { public int ShapeId { get; set; } public string Name { get; set; } public string Kind { get; set; } public int[] Size { get; set; } public List<int> Colors { get; set; } }
public class ShapeCategoryData { public int CategoryId { get; set; } public string Name { get; set; } public List<ShapeData> Shapes { get; set; } }

public class CatalogueFile
{
    public List<CategoryData> Categories { get; set; }
    public List<DesignData> BaseDesigns { get; set; }
    public List<DesignData> FrameDesigns { get; set; }
    public List<TemplateData> Templates { get; set; }
}
public class MaterialsFile
{
    public List<StampCategoryData> StampCategories { get; set; }
    public List<ShapeCategoryData> ShapeCategories { get; set; }
}

/// <summary>Everything the server reads from Data/ at start.</summary>
public class Catalogue
{
    public string DataDir { get; }
    public Settings Settings { get; }
    public List<FontData> Fonts { get; }
    public List<ColorData> Colors { get; }
    public List<NewsData> News { get; }
    public CatalogueFile Cards { get; }
    public MaterialsFile Materials { get; }

    static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };

    public Catalogue(string dataDir)
    {
        DataDir = dataDir;
        T Read<T>(string name) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataDir, name)), Options);
        Settings = Read<Settings>("settings.json");
        Fonts = Read<List<FontData>>("fonts.json");
        Colors = Read<List<ColorData>>("colors.json");
        News = Read<List<NewsData>>("news.json");
        Cards = Read<CatalogueFile>("catalogue.json");
        Materials = Read<MaterialsFile>("materials.json");
        var errors = Check().ToList();
        if (errors.Count > 0) throw new InvalidDataException("catalogue data in " + dataDir + ": " + string.Join("; ", errors));
    }

    /// <summary>Every id a template, shape or news item names must exist, and every item must lie on its 91x55 / 55x91 card.</summary>
    IEnumerable<string> Check()
    {
        foreach (var n in News) if (!DateTime.TryParseExact(n.DateBegin, Service.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) yield return $"news {n.TopicId}: DateBegin";
        foreach (var s in AllShapes) foreach (var c in s.Colors) if (Color(c) == null) yield return $"shape {s.ShapeId}: colour {c}";
        foreach (var (t, side, name) in AllSides)
        {
            var where = $"template {t.Id} {name}";
            if (side.CardDirection is not (1 or 2)) yield return where + ": CardDirection";
            if (side.BaseDesignId != 0 && BaseDesign(side.BaseDesignId)?.Direction != side.CardDirection) yield return where + ": BaseDesignId";
            if (side.FrameDesignId != 0 && FrameDesign(side.FrameDesignId)?.Direction != side.CardDirection) yield return where + ": FrameDesignId";
            double w = side.CardDirection == 2 ? 55 : 91, h = side.CardDirection == 2 ? 91 : 55;
            foreach (var i in side.TemplateItems)
            {
                var item = $"{where} item {i.ID}";
                if (i.X < 0 || i.Y < 0 || i.X + i.Width > w || i.Y + i.Height > h) yield return item + ": outside the card";
                if (TextAttributeId(i.TextAttribute) < 0) yield return item + ": TextAttribute " + i.TextAttribute;
                if (i.Type == 1 && (Font(i.FontId) == null || Color(i.TextColorID) == null || !Settings.FontSizes.Contains((int)i.FontSize))) yield return item + ": font, colour or size";
                if (i.Type == 3 && AllShapes.FirstOrDefault(s => s.ShapeId == i.ShapeID)?.Colors.Contains(i.ShapeColorID) != true) yield return item + ": shape";
                if (i.Type == 4 && !AllStamps.Any(s => s.StampId == i.StampID)) yield return item + ": stamp";
            }
        }
    }

    /// <summary>TextAttribute ids are 1-based positions in settings.json TextAttributes (1 氏名 … 22 QRコード, in the order of the app's Constants.TextAttributeList); no attribute is 0.</summary>
    public int TextAttributeId(string name) => string.IsNullOrEmpty(name) ? 0 : Settings.TextAttributes.IndexOf(name) is var i and >= 0 ? i + 1 : -1;

    public ColorData Color(int id) => Colors.FirstOrDefault(c => c.Id == id);
    public FontData Font(int id) => Fonts.FirstOrDefault(f => f.Id == id);
    public DesignData BaseDesign(int id) => Cards.BaseDesigns.FirstOrDefault(d => d.Id == id);
    public DesignData FrameDesign(int id) => Cards.FrameDesigns.FirstOrDefault(d => d.Id == id);
    public IEnumerable<StampData> AllStamps => Materials.StampCategories.SelectMany(c => c.Stamps);
    public IEnumerable<ShapeData> AllShapes => Materials.ShapeCategories.SelectMany(c => c.Shapes);
    public IEnumerable<(TemplateData Template, SideData Side, string Name)> AllSides =>
        Cards.Templates.SelectMany(t => new[] { (t, t.FrontTemplate, "front"), (t, t.BackTemplate, "back") }).Where(s => s.Item2 != null);

    /// <summary>News whose DateBegin has passed, newest first.</summary>
    public IEnumerable<NewsData> PublishedNews(DateTime now) => News.Where(n => n.Begin <= now).OrderByDescending(n => n.Begin);

    /// <summary>Compares dotted versions part by part as numbers ("1.10" &gt; "1.9"; missing parts are 0). Null when a part is not a number.</summary>
    public static int? CompareVersions(string a, string b)
    {
        static int[] Parse(string v)
        {
            var parts = (v ?? "").Trim().Split('.');
            var r = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++) if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out r[i])) return null;
            return r;
        }
        var x = Parse(a); var y = Parse(b);
        if (x == null || y == null) return null;
        for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
        {
            int p = i < x.Length ? x[i] : 0, q = i < y.Length ? y[i] : 0;
            if (p != q) return p.CompareTo(q);
        }
        return 0;
    }
}
