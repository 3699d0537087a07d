namespace MinnanoMeishi
{
    /// <summary>
    /// Kind of push the app was started from; sent as an int through Android intents.
    /// </summary>
    public class PushNotificationManager
    {
        public enum PushType
        {
            None = 0,
            Torvelia,
        }
    }
}
