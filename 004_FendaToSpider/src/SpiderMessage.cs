/*
 * Message shape with public fields: cmd defaults to "interact.spider", and the nested SpiderData
 * holds the per-message values.
 */
namespace FendaTo.Spider
{
    public class SpiderMessage
    {
        public string cmd = "interact.spider";

        public SpiderData data;

        public class SpiderData
        {
            public string type;

            public string nickname;

            public string content;

            public string studio_id;

            public string token;
        }
    }
}
