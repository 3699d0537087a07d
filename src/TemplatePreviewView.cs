using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// Modal preview of a template with its decide button. The decide button runs the selection
    /// page's DecisionCmd, which closes this modal; on the back step it passes 1 so the back
    /// design brings its own items. The back step of a new card also offers the design alone (0).
    /// </summary>
    public class TemplatePreviewView : ContentView
    {
        public TemplatePreviewView(Command decisionCmd, TemplateBase item, int templateType)
        {
            bool backStep = templateType == (int)TemplateType.Back || templateType == (int)TemplateType.BackEdit;
            Button decideBtn = new Button { Text = "このデザインにする", BackgroundColor = ColorManager.MainColor, TextColor = Color.White };
            decideBtn.Clicked += (s, e) => decisionCmd.Execute(backStep ? (object)1 : null);
            Button designOnlyBtn = new Button { Text = "デザインのみ使用する", IsVisible = templateType == (int)TemplateType.Back };
            designOnlyBtn.Clicked += (s, e) => decisionCmd.Execute(0);
            Button closeBtn = new Button { Text = "閉じる" };
            closeBtn.Clicked += (s, e) => DependencyService.Get<IModalViewService>().Done();

            BackgroundColor = ColorManager.TranslucentBlack;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = 16,
                Children =
                {
                    new Label { Text = backStep ? "うら" : "おもて", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center },
                    new Image { Source = item.ThumbnailImage, WidthRequest = item.ImageWidth, HeightRequest = item.ImageHeight },
                    decideBtn,
                    designOnlyBtn,
                    closeBtn,
                },
            };
        }
    }
}
