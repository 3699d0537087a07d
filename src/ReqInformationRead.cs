/*
 * Request body that adds the id of a read topic to ReqUdid's fields.
 */
namespace MinnanoMeishi
{
    public class ReqInformationRead : ReqUdid
    {
        public int TopicId { get; set; }

        public ReqInformationRead() { }
    }
}
