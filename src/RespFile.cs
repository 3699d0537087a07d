/*
 * API response whose Data carries an ImageCode and its Expire value, both as strings.
 */
namespace MinnanoMeishi
{
    public class RespFile : ResponseBase
    {
        public Contents Data { get; set; }
        public class Contents
        {
            public string ImageCode { get; set; }
            public string Expire { get; set; }
        }
    }
}
