/*
 * Fields shared by every reply; Status is compared with APIManager.APIStatus values to decide
 * success.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// APIレスポンスの基底 {"status":…,"message":…,"data":{…}}
    /// </summary>
    public class ResponseBase
    {
        public System.Net.HttpStatusCode HttpStatus { get; set; }

        public int Status { get; set; }

        public string Message { get; set; }
    }
}
