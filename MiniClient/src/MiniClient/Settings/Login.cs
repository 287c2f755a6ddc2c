using agsXMPP;
using agsXMPP.Xml.Dom;

namespace MiniClient.Settings
{
	public class Login:Element
	{
        public Login()
		{
			TagName = EncodedStrings.GetString(1808692429);
            Namespace = null;
		}

		public Jid Jid
		{
			get
			{
                return GetTagJid(EncodedStrings.GetString(1808692592));
			}
			set
			{
				SetTag(EncodedStrings.GetString(1808692592), value);
			}
		}

		public string Password
		{
			get
			{
				return GetTag(EncodedStrings.GetString(1808679554));
			}
			set
			{
				SetTag(EncodedStrings.GetString(1808679554), value);
			}
		}

		public string Resource
		{
			get
			{
				return GetTag(EncodedStrings.GetString(1808692550));
			}
			set
			{
				SetTag(EncodedStrings.GetString(1808692550), value);
			}
		}

		public int Priority
		{
			get
			{
				return GetTagInt(EncodedStrings.GetString(1808692567));
			}
			set
			{
				SetTag(EncodedStrings.GetString(1808692567), value);
			}
		}

		public int Port
		{
			get
			{
				return GetTagInt(EncodedStrings.GetString(1808692904));
			}
			set
			{
				SetTag(EncodedStrings.GetString(1808692904), value);
			}
		}

		public bool Ssl
		{
			get
			{
				return GetTagBool(EncodedStrings.GetString(1808692925));
			}
			set
			{
				SetTag(EncodedStrings.GetString(1808692925), value);
			}
		}
	}
}
