/*
 * Shape reply nested three levels deep, as categories, then shapes, then one image file per color
 * ID, so one ShapeId can come in several colors.
 */
using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// 図形取得Response
    /// </summary>
    public class RespGetShape : ResponseBase
    {
        public Contents Data { get; set; }

        public class Contents
        {
            public List<ShapeCategoryList> ShapeCategoryList { get; set; }
        }

        public class ShapeCategoryList
        {
            public List<ShapeList> ShapeList { get; set; }
        }

        public class ShapeList
        {
            public int ShapeId { get; set; }
            public List<ShapeImage> ImageList { get; set; }
        }

        public class ShapeImage
        {
            /// <summary>
            /// Picks the file for one color of the shape.
            /// </summary>
            public int ColorID { get; set; }
            public string File { get; set; }
        }
    }
}
