// Stand-in for the DLToolkit.Forms.Controls.FlowListView package (not served here):
// a ListView with the Init call the app makes at start.
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static void Init()
        {
        }
    }
}
