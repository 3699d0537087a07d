using System;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// Raw touch points, which Forms gestures do not give
    /// </summary>
    public class GestureEventArgsBase : EventArgs
    {
        public Point[] Points { get; set; }
    }

    /// <summary>
    /// Transparent view whose platform renderer reports raw touch points through PointUpdate.
    /// </summary>
    public class TapGestureView : View
    {
        public event EventHandler<GestureEventArgsBase> PointUpdate;

        /// <summary>
        /// The renderer calls this for each touch.
        /// </summary>
        public void SendPointUpdate(GestureEventArgsBase args)
        {
            PointUpdate?.Invoke(this, args);
        }
    }
}
