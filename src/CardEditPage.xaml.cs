/*
 * Code-behind for a XAML page whose constructor only loads its markup.
 */
namespace MinnanoMeishi {
    public partial class CardEditPage : global::MinnanoMeishi.CustomContentPage {
        
        public CardEditPage() {
            this.InitializeComponent();
        }
    }
}
