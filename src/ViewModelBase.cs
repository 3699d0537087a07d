using System.ComponentModel;

namespace MinnanoMeishi
{
    /// <summary>
    /// Base of the view-models and of the bound models. It adds no public property, so the
    /// SQLite and JSON models built on it keep their columns and fields.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The page calls this each time it appears.
        /// </summary>
        public virtual void OnEntry()
        {
        }

        /// <summary>
        /// The page calls this each time it disappears.
        /// </summary>
        public virtual void OnExit()
        {
        }

        /// <summary>
        /// Called when the page that shows this view-model is discarded.
        /// </summary>
        public virtual void OnDestroy()
        {
        }
    }
}
