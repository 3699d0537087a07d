/*
 * Reply to device registration; Data.Udid carries the ID the server returns.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// 端末登録Response
    /// </summary>
    public class RespAddDevice : ResponseBase
    {
        public Contents Data { get; set; }

        public class Contents
        {
            public string Udid { get; set; }
        }
    }
}
