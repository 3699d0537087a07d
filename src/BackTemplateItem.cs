/*
 * Template item linked to its back template through BackTemplateID.
 */
namespace MinnanoMeishi
{
    public class BackTemplateItem : TemplateItemBase
    {

        public int BackTemplateID { get; set; }

        public BackTemplateItem()
        {
            
        }
    }
}
