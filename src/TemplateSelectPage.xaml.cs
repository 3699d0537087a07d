/*
 * Keeps the template list and the category list scrolled in step, using the page's
 * TemplateSelectPageViewModel as the link between them, and blocks the device back button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
	/// <summary>
	/// テンプレート一覧 Page
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TemplateSelectPage : CustomContentPage
    {
		/// <summary>
		/// テンプレート一覧 Page
		/// </summary>
        public TemplateSelectPage()
        {
            InitializeComponent ();

            //　リストのスクロール制御
            this.SizeChanged += (_sender, _args) =>
            {
                // The cast throws unless the BindingContext is a TemplateSelectPageViewModel by
                // the time the size changes; each size change replaces the command.
                var Vm = (TemplateSelectPageViewModel)this.BindingContext;

                //　指定indexのアイテムへScrollToする
                Vm.TemplateListScrollToCmd = new Command((_obj) =>
                {
                    // The command's parameter must be a boxed int item index, or the cast throws.
                    TempList.ScrollTo((int)_obj, position: ScrollToPosition.Start, animate: false);
                });
            };

            //　テンプレート(中央表示)のindexに合わせてカテゴリリストをスクロール
            TempList.Scrolled += (_obj, _e) =>
            {
                var Index = ((TemplateSelectPageViewModel)this.BindingContext).GetCenterItemCtgIndex(_e.CenterItemIndex);
                // A negative index means no category matches, so the category list stays where it
                // is.
                if (Index >= 0)
                {
                    CtgList.ScrollTo(Index, position: ScrollToPosition.Center, animate: true);
                }
            };
        }

        /// <summary>
        /// デバイスの戻るボタンが押されたとき
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the default back navigation never
            // runs.
            return true;
        }
    }
}
