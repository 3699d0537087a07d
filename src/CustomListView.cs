using System.Windows.Input;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// ListView of the app's lists: a tap runs ItemTappedCommand with the ItemTappedEventArgs.
    /// Cells find their list through Parent.
    /// </summary>
    public class CustomListView : ListView
    {
        public static readonly BindableProperty ItemTappedCommandProperty =
            BindableProperty.Create(nameof(ItemTappedCommand), typeof(ICommand), typeof(CustomListView), null);

        public ICommand ItemTappedCommand
        {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public CustomListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            ItemTapped += (sender, e) =>
            {
                if (ItemTappedCommand?.CanExecute(e) == true)
                {
                    ItemTappedCommand.Execute(e);
                }
            };
        }
    }
}
