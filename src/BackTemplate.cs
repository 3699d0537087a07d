/*
 * Back-side template type that adds nothing to TemplateBase.
 */
using SQLite;

namespace MinnanoMeishi
{
    public class BackTemplate : TemplateBase
    {
        public BackTemplate()
        {
            
        }
    }
}
