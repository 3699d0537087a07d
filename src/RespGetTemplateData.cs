using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// テンプレートリスト情報取得Response
    /// </summary>
    public class RespGetTemplateData : ResponseBase
    {
        /// <summary>
        /// レスポンスボディ格納領域
        /// </summary>
        public Contents Data { get; set; }

        /// <summary>
        /// Data構造体
        /// </summary>
        public class Contents
        {
            /// <summary>
            /// テンプレートリスト
            /// </summary>
            public List<Template> TemplateList { get; set; }
        }
    }
}
