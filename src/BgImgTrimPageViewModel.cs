/*
 * View-model state for a modal page where the background picture of a front or back card template
 * is trimmed. The constructor copies each given template's background picture, X, Y and scale into
 * the Org fields before it stores the templates. The page then edits those templates in place.
 * NavCmd writes the copies back and pops the modal, which discards the edits. The card size and
 * cut-line margin are kept for layout binding, and the design and frame image sources are read
 * from the front template when there is one, otherwise from the back. Every setter raises a change
 * notification named by string.
 */
using System.Collections.ObjectModel;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
    public class BgImgTrimPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Copies taken when the page opens, kept only for NavCmd to restore. A side whose template
        /// was null keeps default values here, and NavCmd skips that side too.
        /// </summary>
        public string OrgFrontBackgroundOriginalPicture;
        public string OrgBackBackgroundOriginalPicture;

        public double OrgFrontBackgroundOriginalPictureX;
        public double OrgBackBackgroundOriginalPictureX;

        public double OrgFrontBackgroundOriginalPictureY;
        public double OrgBackBackgroundOriginalPictureY;

        public double OrgFrontBackgroundOriginalPictureScale;
        public double OrgBackBackgroundOriginalPictureScale;

        public BgImgTrimPageViewModel(FrontTemplate _frontTemplate, BackTemplate _backTemplate,
        ObservableCollection<EditTemplateItem> items, double _meishiWidth, double _meishiHeight, Thickness _cutLineSizeImageMargin)
        {
            // The copies must be read before the templates are edited through this view model. The
            // strings and doubles hold their values even when the same template objects change
            // later.
            if (_frontTemplate != null)
            {
                OrgFrontBackgroundOriginalPicture = _frontTemplate.BackgroundOriginalPicture;
                OrgFrontBackgroundOriginalPictureX = _frontTemplate.BackgroundOriginalPictureX;
                OrgFrontBackgroundOriginalPictureY = _frontTemplate.BackgroundOriginalPictureY;
                OrgFrontBackgroundOriginalPictureScale = _frontTemplate.BackgroundOriginalPictureScale;
            }
            if (_backTemplate != null)
            {
                OrgBackBackgroundOriginalPicture = _backTemplate.BackgroundOriginalPicture;
                OrgBackBackgroundOriginalPictureX = _backTemplate.BackgroundOriginalPictureX;
                OrgBackBackgroundOriginalPictureY = _backTemplate.BackgroundOriginalPictureY;
                OrgBackBackgroundOriginalPictureScale = _backTemplate.BackgroundOriginalPictureScale;
            }
            FrontTemplate = _frontTemplate;
            BackTemplate = _backTemplate;
            FrameVisible = true;
            MeishiItemsSource = items;
            MeishiWidth = _meishiWidth;
            MeishiHeight = _meishiHeight;
            // Only the left and top insets are kept separately. The right and bottom insets are
            // reached only through CutLineSizeImageMargin.
            WidthMargin = _cutLineSizeImageMargin.Left;
            HeightMargin = _cutLineSizeImageMargin.Top;
            // This is assigned after MeishiHeight. Setting CutLineSizeImageMargin alone raises no
            // notification for DelMarginMeishiHeight, only for itself.
            CutLineSizeImageMargin = _cutLineSizeImageMargin;
        }

        public Command CompCommand { get; set; }

        /// <summary>
        /// Each read builds a new Command. Its action runs inside ProcessManager.CanInvoke,
        /// restores every saved background value on each non-null template, and then pops the modal
        /// page.
        /// </summary>
        public Command NavCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        if (FrontTemplate != null)
                        {
                            FrontTemplate.BackgroundOriginalPicture = OrgFrontBackgroundOriginalPicture;
                            FrontTemplate.BackgroundOriginalPictureX = OrgFrontBackgroundOriginalPictureX;
                            FrontTemplate.BackgroundOriginalPictureY = OrgFrontBackgroundOriginalPictureY;
                            FrontTemplate.BackgroundOriginalPictureScale = OrgFrontBackgroundOriginalPictureScale;
                        }
                        if (BackTemplate != null)
                        {
                            BackTemplate.BackgroundOriginalPicture = OrgBackBackgroundOriginalPicture;
                            BackTemplate.BackgroundOriginalPictureX = OrgBackBackgroundOriginalPictureX;
                            BackTemplate.BackgroundOriginalPictureY = OrgBackBackgroundOriginalPictureY;
                            BackTemplate.BackgroundOriginalPictureScale = OrgBackBackgroundOriginalPictureScale;
                        }

                        PageManager.PopModalAsync(true, true);
                    });
                });
            }
        }

        /// <summary>
        /// Hides the frame overlay. The constructor starts it visible, and no command here turns it
        /// back on.
        /// </summary>
        public Command ViewTapCmd
        {
            get
            {
                return new Command(() =>
                {
                    FrameVisible = false;
                });
            }
        }

        ObservableCollection<EditTemplateItem> meishiItemsSource;
        public ObservableCollection<EditTemplateItem> MeishiItemsSource
        {
            get
            {
                return meishiItemsSource;
            }
            set
            {
                meishiItemsSource = value;
                OnPropertyChanged("MeishiItemsSource");
            }
        }

        double meishiWidth;
        public double MeishiWidth
        {
            get
            {
                return meishiWidth;
            }
            set
            {
                meishiWidth = value;
                OnPropertyChanged("MeishiWidth");
            }
        }

        double meishiHeight;
        public double MeishiHeight
        {
            get
            {
                return meishiHeight;
            }
            set
            {
                meishiHeight = value;
                OnPropertyChanged("MeishiHeight");
                // DelMarginMeishiHeight is derived from this height, so bindings to it are told to
                // refresh as well.
                OnPropertyChanged("DelMarginMeishiHeight");
            }
        }

        /// <summary>
        /// Card height less the top and bottom cut-line insets. For example, height 300 with top 10
        /// and bottom 12 gives 278.
        /// </summary>
        public double DelMarginMeishiHeight
        {
            get
            {
                return MeishiHeight - CutLineSizeImageMargin.Top - CutLineSizeImageMargin.Bottom;
            }
        }

        Thickness cutLineSizeImageMargin;
        public Thickness CutLineSizeImageMargin
        {
            get
            {
                return cutLineSizeImageMargin;
            }
            set
            {
                cutLineSizeImageMargin = value;
                OnPropertyChanged("CutLineSizeImageMargin");
            }
        }

        /// <summary>
        /// Returns the front template's base design image when a front template is set, otherwise
        /// the back template's. A null or empty image path is returned as "".
        /// </summary>
        public string DesignImgSource
        {
            get
            {
                if (frontTemplate != null)
                {
                    if (string.IsNullOrEmpty(frontTemplate.BaseDesignImage))
                    {
                        return "";
                    }
                    return frontTemplate.BaseDesignImage;
                }
                else
                {
                    if (string.IsNullOrEmpty(backTemplate.BaseDesignImage))
                    {
                        return "";
                    }
                    return backTemplate.BaseDesignImage;
                }
            }
        }

        /// <summary>
        /// Same choice as DesignImgSource, with the same "" for a missing path, but for the frame
        /// design image.
        /// </summary>
        public string FrameImgSource
        {
            get
            {
                if (frontTemplate != null)
                {
                    if (string.IsNullOrEmpty(frontTemplate.FrameDesignImage))
                    {
                        return "";
                    }
                    return frontTemplate.FrameDesignImage;
                }
                else
                {
                    if (string.IsNullOrEmpty(backTemplate.FrameDesignImage))
                    {
                        return "";
                    }
                    return backTemplate.FrameDesignImage;
                }
            }
        }

        /// <summary>
        /// Starts true in the constructor. ViewTapCmd is the only code here that sets it to false.
        /// </summary>
        bool frameVisible;
        public bool FrameVisible
        {
            get
            {
                return frameVisible;
            }
            set
            {
                frameVisible = value;
                OnPropertyChanged("FrameVisible");
            }
        }

        double heightMargin;
        public double HeightMargin
        {
            get
            {
                return heightMargin;
            }
            set
            {
                heightMargin = value;
                OnPropertyChanged("HeightMargin");
            }
        }
        double widthMargin;
        public double WidthMargin
        {
            get
            {
                return widthMargin;
            }
            set
            {
                widthMargin = value;
                OnPropertyChanged("WidthMargin");
            }
        }

        FrontTemplate frontTemplate;
        public FrontTemplate FrontTemplate
        {
            get
            {
                return frontTemplate;
            }
            set
            {
                frontTemplate = value;
                OnPropertyChanged("FrontTemplate");
            }
        }

        BackTemplate backTemplate;
        public BackTemplate BackTemplate
        {
            get
            {
                return backTemplate;
            }
            set
            {
                backTemplate = value;
                OnPropertyChanged("BackTemplate");
            }
        }

        bool selectPictureFlg;
        public bool SelectPictureFlg
        {
            get
            {
                return selectPictureFlg;
            }
            set
            {
                selectPictureFlg = value;
                OnPropertyChanged("SelectPictureFlg");
            }
        }
    }
}
