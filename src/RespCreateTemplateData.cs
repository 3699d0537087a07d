/*
 * API response whose Data carries thumbnail image URLs for a template's front and back sides.
 */
namespace MinnanoMeishi
{
    public class RespCreateTemplateData : ResponseBase
    {
        public Contents Data { get; set; }
        public class Contents
        {
            public string FrontTemplateThumbnailImageUrl { get; set; }
            public string BackTemplateThumbnailImageUrl { get; set; }
        }
    }
}
