using System.Configuration;
using agsXMPP;
using agsXMPP.Xml.Dom;

internal sealed class Session
{
    #region Member Variables

    private static Session          instance;
    private XmppClientConnection     connection      = new XmppClientConnection();
    private readonly XmlHandler     traceHandler    = (sender, xml) => AppContext.WriteLog(xml);

    public static readonly Jid      Room            = new Jid(ConfigurationManager.AppSettings["Room"]);

    #endregion

    #region Construction And Destruction

    static Session()
    {
        ElementFactory.AddElementType(EncodedStrings.GetString(1808694035), EncodedStrings.GetString(1808694112), typeof(MiniClient.StockMessage));
        ElementFactory.AddElementType(EncodedStrings.GetString(1808692429), null, typeof(MiniClient.Settings.Login));
    }

    #endregion

    #region Public Function

    public static Session GetInstance()
    {
        if (instance == null)
        {
            instance = new Session();
        }

        return instance;
    }

    public void AddAuthErrorHandler(ElementEventHandler handler)    { connection.OnAuthError += new XmppElementHandler(handler); }
    public void AddLoginHandler(ObjectHandler handler)              { connection.OnLogin += handler; }
    public void AddMessageHandler(MessageHandler handler)           { connection.OnMessage += handler; }
    public void AddCloseHandler(ObjectHandler handler)              { connection.OnClose += handler; }
    public void AddErrorHandler(ErrorHandler handler)               { connection.OnError += handler; }
    public void AddIqHandler(IqHandler handler)                     { connection.OnIq += handler; }
    public void AddReadXmlHandler(XmlHandler handler)               { connection.OnReadXml += handler; }
    public void AddRoomMessageHandler(MessageCB handler)            { connection.MessageGrabber.Add(Room, handler, null); }
    public void AddRoomPresenceHandler(PresenceCB handler)          { connection.PresenceGrabber.Add(Room, handler, null); }

    public void Open(string jid, string password, string resource, int port, int priority, bool ssl)
    {
        Jid user                    = new Jid(jid);
        connection.Server           = user.Server;
        connection.ConnectServer    = ConfigurationManager.AppSettings["ConnectServer"];
        connection.Username         = user.User;
        connection.Password         = password;
        connection.Resource         = resource;
        connection.Port             = port;
        connection.Priority         = priority;
        connection.UseSSL           = ssl;
        connection.OnReadXml       -= traceHandler;
        connection.OnReadXml       += traceHandler;
        connection.Open();
    }

    public void Close()
    {
        connection.Close();
    }

    public void EndStream()
    {
        connection.OnReadXml -= traceHandler;
    }

    public void Reset()
    {
        connection = new XmppClientConnection();
    }

    public Jid GetMyJid()
    {
        return connection.MyJID;
    }

    public Jid GetEmployeeInfo()
    {
        return connection.MyJID;
    }

    public void Send(Element element)
    {
        connection.Send(element);
    }

    #endregion
}
