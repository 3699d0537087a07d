/*
 * Stamp reply nested as categories, then stamps; unlike shapes, each stamp has one file and no
 * color variants.
 */
using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// スタンプ取得Response
    /// </summary>
    public class RespGetStamp : ResponseBase
    {
        public Contents Data { get; set; }

        public class Contents
        {
            public List<StampCategoryList> StampCategoryList { get; set; }
        }

        public class StampCategoryList
        {
            public List<StampList> StampList { get; set; }
        }

        public class StampList
        {
            public int StampId { get; set; }
            public string File { get; set; }
        }
    }
}
