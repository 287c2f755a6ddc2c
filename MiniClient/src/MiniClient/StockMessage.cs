using agsXMPP.Xml.Dom;

namespace MiniClient
{
    public class StockMessage : Element
    {
        public StockMessage()
        {
            TagName = EncodedStrings.GetString(1808694035);
            Namespace = EncodedStrings.GetString(1808694112);
        }

        public StockMessage(string Info)
            : this()
        {
            MessageContent = Info;
        }

        public string MessageContent
        {
            get
            {
                return GetTag(EncodedStrings.GetString(1808694035));
            }
            set
            {
                SetTag(EncodedStrings.GetString(1808694035), value.ToString());
            }
        }
    }
}
