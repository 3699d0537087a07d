/*
 * SQLite row for one side of a card, tied to its Card through CardID. It holds the template, the
 * direction, the thumbnail and background file names, and the original picture's position and
 * scale. The path properties are kept out of the table and join each file name to its content
 * folder.
 */
using SQLite;

namespace MinnanoMeishi
{
    /// <summary>
    /// 名刺の片面。Type 1 表面 / 2 裏面、CardDirection 1 横 / 2 縦
    /// </summary>
    public class CardBase
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int CardID { get; set; }

        public int Type { get; set; }

        public int CardDirection { get; set; }

        /// <summary>
        /// テンプレートID（0 はテンプレートなし）
        /// </summary>
        public int TemplateID { get; set; }

        public string ThumbnailImageName { get; set; }

        public string BackgroundPictureName { get; set; }

        public string BackgroundPictureOrgImgName { get; set; }

        public double BackgroundPictureOrgImgX { get; set; }

        public double BackgroundPictureOrgImgY { get; set; }

        public double BackgroundPictureOrgImgScale { get; set; }

        public string Update { get; set; }

        /// <summary>
        /// Type 2 uses the back thumbnail folder, and every other value uses the front one.
        /// </summary>
        [Ignore]
        public string ThumbnailImagePath => GetPath(Type == 2 ? AppDataFolders.BackThumbnailImage : AppDataFolders.FrontThumbnailImage, ThumbnailImageName);

        [Ignore]
        public string BackgroundPicturePath => GetPath(AppDataFolders.BgImage, BackgroundPictureName);

        [Ignore]
        public string BackgroundPictureOrgImgPath => GetPath(AppDataFolders.BgOrgImage, BackgroundPictureOrgImgName);

        /// <summary>
        /// An empty name gives an empty path.
        /// </summary>
        private static string GetPath(AppDataFolders folder, string name)
        {
            // The name is joined with '/' to the folder path that ContentsManager returns.
            return string.IsNullOrEmpty(name) ? "" : ContentsManager.GetContentsPath(folder) + "/" + name;
        }
    }
}
