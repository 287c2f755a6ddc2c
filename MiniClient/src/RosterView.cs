using System;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using MiniClient;
using Message = agsXMPP.protocol.client.Message;

public sealed class RosterView : UserControl
{
    #region Member Variables

    public ChatWidgetPanel  ChatPanel       = new ChatWidgetPanel();
    public ListBox          OccupantList    = new ListBox();
    public Label            OccupantCount   = new Label();
    public Label            StatusLabel     = new Label();

    #endregion

    #region Construction And Destruction

    public RosterView()
    {
        this.ChatPanel.Dock         = DockStyle.Fill;
        this.ChatPanel.AddMessageSent(new ResultEventHandler(this.ChatPanel_MessageSent));
        this.OccupantList.Dock      = DockStyle.Right;
        this.OccupantList.Width     = 150;
        this.OccupantCount.Dock     = DockStyle.Top;
        this.StatusLabel.Dock       = DockStyle.Bottom;
        this.Controls.AddRange(new Control[] { this.ChatPanel, this.OccupantList, this.OccupantCount, this.StatusLabel });
    }

    #endregion

    #region Public Function

    public void OnLoggedIn()
    {
        Presence presence   = new Presence();
        presence.To         = new Jid(Session.Room.Bare + "/" + XmppSession.GetInstance().GetUserName());
        presence.AddChild(new Element("x", "http://jabber.org/protocol/muc"));
        Session.GetInstance().Send(presence);
        this.ShowStatus(Session.GetInstance().GetMyJid().ToString());
    }

    public void RefreshView()
    {
        this.OccupantCount.Text = this.OccupantList.Items.Count.ToString();
    }

    public void ShowStatus(string text)
    {
        this.StatusLabel.Text = text;
    }

    public void ShowChatMessage(Message message)
    {
        this.ChatPanel.DisplayMessage(message);
    }

    public void ShowRoomMessage(Message message)
    {
        this.ChatPanel.DisplayMessage(message);
    }

    public void ShowStockMessage(Message message)
    {
        StockMessage stock  = (StockMessage)message.SelectSingleElement(typeof(StockMessage));
        string time         = message.GetTag(EncodedStrings.GetString(1808679498)) ?? DateTime.Now.ToString(EncodedStrings.GetString(1808683975));
        this.ChatPanel.DisplayChatMessage(EncodedStrings.GetString(1808679812), stock.MessageContent, time);
    }

    public void AddOccupant(Presence presence)
    {
        if (!this.OccupantList.Items.Contains(presence.From.Resource))
        {
            this.OccupantList.Items.Add(presence.From.Resource);
        }
    }

    public void RemoveOccupant(Presence presence)
    {
        this.OccupantList.Items.Remove(presence.From.Resource);
    }

    #endregion

    #region Event Handler

    private void ChatPanel_MessageSent(object sender, ChatMessage e)
    {
        Session.GetInstance().Send(new Message(Session.Room, MessageType.groupchat, e.text));
        this.ChatPanel.ClearChatMessages();
    }

    #endregion
}
