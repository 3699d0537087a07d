/*
 * Reply that gives design images and frame images as two separate lists of DesignList entries.
 */
using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// デザイン画像・フレーム画像一覧Response
    /// </summary>
    public class RespGetDesignList : ResponseBase
    {
        public Contents Data { get; set; }

        public class Contents
        {
            public List<DesignList> BaseDesignList { get; set; }
            public List<DesignList> BaseFrameList { get; set; }
        }
    }
}
