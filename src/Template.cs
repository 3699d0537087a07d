/*
 * Template record stored under the SQLite key Id, with its category, priority, orientation, limit
 * and publication fields. FrontTemplate and BackTemplate are kept out of the table, so a table
 * read leaves them unset and they must be assigned separately.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class Template : ViewModelBase
    {
        [SQLite.PrimaryKey]
        public int Id{get;set;}
        public string Name{get;set;}
        public int CategoryId{get;set;}   
        public int Priority{get;set;}
        public int Orientation{get;set;}
        public bool Limit{get;set;}
        public string LimitDate{get;set;}
        public bool IsPublic{get;set;}
        public string Update{get;set;}

        [SQLite.Ignore]
        public TemplateBase FrontTemplate { get; set; }
        [SQLite.Ignore]
        public TemplateBase BackTemplate { get; set; }
    }
}
