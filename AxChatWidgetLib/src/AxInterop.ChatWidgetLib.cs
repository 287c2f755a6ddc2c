/*
 * Hosts an ActiveX chat control on Windows Forms and bridges its methods and events to .NET.
 * AxHost calls AttachInterfaces to fetch the control's interface into ocx, and the public methods
 * forward to it. They throw InvalidActiveXStateException while ocx is null. CreateSink connects an
 * AxChatWidgetEventMulticaster as the control's event sink. The multicaster wraps each callback's
 * argument in an event object and raises the matching event on the wrapper. DetachSink disconnects
 * that sink.
 */
#pragma warning disable 1591

namespace AxChatWidgetLib
{
    [System.ComponentModel.DesignTimeVisibleAttribute(true)]
    [System.ComponentModel.DefaultEvent("SendChatMessages")]
    [System.Windows.Forms.AxHost.ClsidAttribute("{e7636294-9891-45e3-b906-3782bcdef604}")]
    public class AxChatWidget : System.Windows.Forms.AxHost
    {
        
        /// <summary>
        /// Stays null if GetOcx or the cast fails in AttachInterfaces, since that exception is
        /// swallowed; every forwarding method then throws instead of calling the control.
        /// </summary>
        private ChatWidgetLib._DChatWidget ocx = null;

        private AxChatWidgetEventMulticaster eventMulticaster = null;

        /// <summary>
        /// Set only in CreateSink; if that failed it stays null, and DetachSink's Disconnect call
        /// then fails inside its own catch.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Passes the same class id as the ClsidAttribute above, written without braces.
        /// </summary>
        public AxChatWidget() : 
                base("e7636294-9891-45e3-b906-3782bcdef604")
        {
        }
        
        /// <summary>
        /// Handlers get the AxChatWidget as sender, not the underlying control object.
        /// </summary>
        public event _DChatWidgetEvents_SendChatMessagesEventHandler SendChatMessages;

        public event _DChatWidgetEvents_OnClickLogLinkEventHandler OnClickLogLink;
        
        public virtual void flushChatMessages(string userName, string msgBody, string timeString)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("flushChatMessages", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.flushChatMessages(userName, msgBody, timeString);
        }
        
        public virtual void clearHistoryMessage()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("clearHistoryMessage", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.clearHistoryMessage();
        }

        public virtual void clearChatMessage()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("clearChatMessage", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.clearChatMessage();
        }

        /// <summary>
        /// Any failure here is swallowed, so the control may run with no sink connected and its
        /// events never reach .NET handlers.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxChatWidgetEventMulticaster(this);
                // Uses ocx, so it depends on AttachInterfaces having already set it; typeof names
                // the event interface whose connection point is joined.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(ChatWidgetLib._DChatWidgetEvents));
            } catch (System.Exception)
            {
            }
        }
        
        protected override void DetachSink()
        {
            try
            {
                this.cookie.Disconnect();
            } catch (System.Exception)
            {
            }
        }
        
        protected override void AttachInterfaces()
        {
            try
            {
                this.ocx = ((ChatWidgetLib._DChatWidget)(this.GetOcx()));
            } catch (System.Exception)
            {
            }
        }
        
        /// <summary>
        /// With no subscribers the control's event is dropped silently.
        /// </summary>
        internal void RaiseOnSendChatMessages(object sender, _DChatWidgetEvents_SendChatMessagesEvent e)
        {
            if ((this.SendChatMessages != null))
            {
                this.SendChatMessages(sender, e);
            }
        }

        internal void RaiseOnOnClickLogLink(object sender, _DChatWidgetEvents_OnClickLogLinkEvent e)
        {
            if ((this.OnClickLogLink != null))
            {
                this.OnClickLogLink(sender, e);
            }
        }
    }

    /// <summary>
    /// One instance is built for each SendChatMessages callback, holding the string the control
    /// passed.
    /// </summary>
    public class _DChatWidgetEvents_SendChatMessagesEvent
    {
        
        public string body;

        public _DChatWidgetEvents_SendChatMessagesEvent(
                    string body)
        {
            this.body = body;
        }
    }

    public class _DChatWidgetEvents_OnClickLogLinkEvent
    {
        
        public string linkUrl;

        public _DChatWidgetEvents_OnClickLogLinkEvent(
                    string linkUrl)
        {
            this.linkUrl = linkUrl;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None exposes only the implemented event interface to COM, which is what
    /// the connection point calls into.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxChatWidgetEventMulticaster : ChatWidgetLib._DChatWidgetEvents
    {
        
        private AxChatWidget parent;

        public AxChatWidgetEventMulticaster(AxChatWidget parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// Called by the control through the connection point; it forwards to the parent, so events
        /// only flow while parent is alive and connected.
        /// </summary>
        public virtual void SendChatMessages(string body)
        {
            _DChatWidgetEvents_SendChatMessagesEvent e = new _DChatWidgetEvents_SendChatMessagesEvent(body);
            this.parent.RaiseOnSendChatMessages(this.parent, e);
        }

        /// <summary>
        /// Mirrors SendChatMessages: wraps linkUrl and raises OnClickLogLink on the parent.
        /// </summary>
        public virtual void OnClickLogLink(string linkUrl)
        {
            _DChatWidgetEvents_OnClickLogLinkEvent e = new _DChatWidgetEvents_OnClickLogLinkEvent(linkUrl);
            this.parent.RaiseOnOnClickLogLink(this.parent, e);
        }
    }

    public delegate void _DChatWidgetEvents_OnClickLogLinkEventHandler(object sender, _DChatWidgetEvents_OnClickLogLinkEvent e);

    public delegate void _DChatWidgetEvents_SendChatMessagesEventHandler(object sender, _DChatWidgetEvents_SendChatMessagesEvent e);
}
