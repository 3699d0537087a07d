/*
 * Category record stored in SQLite under ID. Only ID, Name, Priority and IsPublic go into JSON;
 * every other member carries JsonIgnore and is left out. BadgeVisible and IsSelectedColor raise
 * change notifications only when their value actually changes. TextColor is derived from
 * IsSelectedColor rather than stored.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class Category : ViewModelBase
    {
        /// <summary>
        /// ID
        /// </summary>
        [SQLite.PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// 名前
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 優先度
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 公開状態
        /// </summary>
        public bool IsPublic { get; set; }

        /// <summary>
        /// サムネイル画像 <for Xamarin>
        /// </summary>
        [JsonIgnore]
        public String ThumbnailImage
        {
            // Read-only and fixed: no state of the category affects the value returned.
            get
            {
                return "";
            }
        }

        /// <summary>
        /// 更新日時
        /// </summary>
        [JsonIgnore]
        public string Update { get; set; }

        [JsonIgnore]
        private bool badgeVisible;

        [JsonIgnore]
        public bool BadgeVisible
        {
            get { return badgeVisible; }
            set
            {
                // The equality check keeps bindings from refreshing when the same value is
                // assigned again.
                if (badgeVisible != value)
                {
                    badgeVisible = value;
                    OnPropertyChanged(nameof(BadgeVisible));
                }
            }
        }
        [JsonIgnore]
        private Color isSelectedColor;

        [JsonIgnore]
        public Color IsSelectedColor
        {
            get { return isSelectedColor; }
            set
            {
                if (isSelectedColor != value)
                {
                    isSelectedColor = value;
                    OnPropertyChanged(nameof(IsSelectedColor));
                    // TextColor is computed from this value, so its change is raised too, and
                    // bound text recolors with the selection.
                    OnPropertyChanged(nameof(TextColor));
                }
            }
        }
        [JsonIgnore]
        public Color TextColor
        {
            get
            {
                // A category whose IsSelectedColor equals ColorManager.MainColor shows MainColor
                // text. A category with any other color shows Gray text.
                if (IsSelectedColor.Equals(ColorManager.MainColor))
                {
                    return ColorManager.MainColor;
                }
                else
                {
                    return ColorManager.Gray;
                }
            }
        }
    }
}
