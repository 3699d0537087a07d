/*
 * Hooks the page's pan and pinch gestures to StaticMeishiView's handlers, so that dragging and
 * pinching drive that view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BgImgTrimPage : CustomContentPage
    {
        private PinchGestureRecognizer pinchGesture;
        private PanGestureRecognizer panGesture;

        public BgImgTrimPage()
        {
            InitializeComponent();

            //ドラッグ時
            panGesture = new PanGestureRecognizer();
            // Both recognizers are attached to Grid, not to the view itself, so touches anywhere
            // on the grid reach the view's handlers.
            panGesture.PanUpdated += StaticMeishiView.OnPanUpdated;
            Grid.GestureRecognizers.Add(panGesture);
            //ピンチ時
            pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += StaticMeishiView.OnPinchUpdated;
            Grid.GestureRecognizers.Add(pinchGesture);
        }

      
    }
}
