using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// Behavior that CustomTabbedPage attaches to itself.
    /// </summary>
    public class TabbedPageBehavior : Behavior<TabbedPage>
    {
    }
}
