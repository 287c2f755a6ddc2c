/*
 * Connects a COM chat widget to .NET code: method calls go through ChatWidgetClass to the COM
 * object, and .NET handlers subscribe to the widget's two outgoing events through
 * _DChatWidgetEvents_Event. Subscriptions are handled by _DChatWidgetEvents_EventProvider. On
 * first use it looks up the widget's connection point for the event interface. For each added
 * handler it advises a new _DChatWidgetEvents_SinkHelper and keeps it along with its cookie. When
 * the widget raises an event, the connection point calls the sink, which passes the string on to
 * its stored delegate. Removing the last sink, or calling Finalize, unadvises sinks and releases
 * the connection point.
 */
#pragma warning disable 1591

namespace ChatWidgetLib
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System;
    
    
    /// <summary>
    ///   <para>
    ///		Event Sink Helper.</para>
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)][TypeLibType(TypeLibTypeFlags.FHidden)] public sealed class _DChatWidgetEvents_SinkHelper : _DChatWidgetEvents 
    {
        /// <summary>
        /// Set by the provider to the handler this sink forwards SendChatMessages to; a sink made
        /// for OnClickLogLink leaves it null, so that event is ignored by this sink.
        /// </summary>
        public _DChatWidgetEvents_SendChatMessagesEventHandler m_SendChatMessagesDelegate;
        public _DChatWidgetEvents_OnClickLogLinkEventHandler m_OnClickLogLinkDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise; the provider hands it back to Unadvise to
        /// detach exactly this sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Invoked by the COM widget through the connection point; with no delegate set the call
        /// returns without doing anything.
        /// </summary>
        public void SendChatMessages(string body) 
        {
            if ((m_SendChatMessagesDelegate != null))
            {
                m_SendChatMessagesDelegate(body);
                return;
            }
        }

        public void OnClickLogLink(string linkUrl) 
        {
            if ((m_OnClickLogLinkDelegate != null))
            {
                m_OnClickLogLinkDelegate(linkUrl);
                return;
            }
        }

        /// <summary>
        /// The provider's add methods create sinks this way and fill in the cookie and one delegate
        /// right after Advise.
        /// </summary>
        internal _DChatWidgetEvents_SinkHelper() 
        {
            this.m_dwCookie = 0;
            m_SendChatMessagesDelegate = null;
            m_OnClickLogLinkDelegate = null;
        }
    }
    
    /// <summary>
    ///   <para>
    ///		Event Sink Class.</para>
    /// </summary>
    sealed internal partial class _DChatWidgetEvents_EventProvider : _DChatWidgetEvents_Event, IDisposable 
    {
        /// <summary>
        /// The COM widget object, cast in the constructor; a failed cast throws
        /// InvalidCastException there.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink helper per added handler, in add order; null until Init runs and again after
        /// the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not yet set up or already released, and the add methods use that to trigger
        /// Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Lazily finds the connection point and creates the sink list; the add methods call it
        /// under the lock.
        /// </summary>
        private void Init() 
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            // Interface ID of the event interface whose connection point is requested, given as
            // raw bytes.
            Guid IID_Event = new Guid(new byte[] {
                    227, 131, 143, 236, 153, 201, 12, 65, 182, 124, 194, 152, 123, 134, 196, 
                    234});
            // If the container does not expose this interface the call throws before the list is
            // created, so the next add tries Init again.
            m_ConnectionPointContainer.FindConnectionPoint(ref IID_Event, out pCP);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pCP));
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each added handler gets its own sink and cookie, so adding the same delegate twice
        /// advises two sinks and it runs twice per event.
        /// </summary>
        public void add_SendChatMessages(_DChatWidgetEvents_SendChatMessagesEventHandler value) 
        {
            // Locks on the provider itself so adds, removes and Finalize do not interleave on the
            // shared list and connection point.
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _DChatWidgetEvents_SinkHelper helper = new _DChatWidgetEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the delegate is stored; an event arriving in between reaches
                // a sink with a null delegate and is dropped.
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_SendChatMessagesDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes only the first sink whose SendChatMessages delegate equals value; a value with
        /// no match, or a remove before any add, changes nothing.
        /// </summary>
        public void remove_SendChatMessages(_DChatWidgetEvents_SendChatMessagesEventHandler value) 
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < cnt); index = (index + 1))
                    {
                        _DChatWidgetEvents_SinkHelper helper = ((_DChatWidgetEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // Sinks built for OnClickLogLink have a null delegate here, so they are
                        // skipped rather than matched.
                        if (((helper.m_SendChatMessagesDelegate != null) 
                                    && helper.m_SendChatMessagesDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // cnt is the count before this removal, so while other sinks remain
                            // the connection point is kept. Example: with 3 sinks, removing one
                            // leaves 2 and keeps it; with 1 sink the code falls through to
                            // release.
                            if ((cnt > 1)) break;
                            // The last sink is gone, so the COM reference is released and both
                            // fields are nulled; the next add then runs Init again.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as add_SendChatMessages, but the handler goes into the sink's OnClickLogLink
        /// slot.
        /// </summary>
        public void add_OnClickLogLink(_DChatWidgetEvents_OnClickLogLinkEventHandler value) 
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _DChatWidgetEvents_SinkHelper helper = new _DChatWidgetEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnClickLogLinkDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as remove_SendChatMessages, matching on the OnClickLogLink delegate instead.
        /// </summary>
        public void remove_OnClickLogLink(_DChatWidgetEvents_OnClickLogLinkEventHandler value) 
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < cnt); index = (index + 1))
                    {
                        _DChatWidgetEvents_SinkHelper helper = ((_DChatWidgetEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        if (((helper.m_OnClickLogLinkDelegate != null) 
                                    && helper.m_OnClickLogLinkDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if ((cnt > 1)) break;
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Nothing is looked up here; the connection point is found only when the first handler is
        /// added.
        /// </summary>
        public _DChatWidgetEvents_EventProvider(object container) 
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }

        /// <summary>
        /// Tears down all subscriptions through Finalize, then calls GC.SuppressFinalize on this
        /// provider.
        /// </summary>
        public void Dispose() 
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    ///   <para>
    ///		Interface generated by importing type library ChatWidgetLib</para>
    /// </summary>
    [Guid("F6254557-EC1E-480C-9D24-99452574F381")] [ComImport] [TypeLibType(4096)] [InterfaceType(2)]
    public interface _DChatWidget 
    {
        /// <summary>
        /// Dispatch ID 1 pushes one chat message to the widget as user name, body and time string,
        /// each marshalled as a BSTR.
        /// </summary>
        [DispId(1)] void flushChatMessages([MarshalAs(UnmanagedType.BStr)] string userName, [MarshalAs(UnmanagedType.BStr)] string msgBody, [MarshalAs(UnmanagedType.BStr)] string timeString);
    
        [DispId(2)] void clearHistoryMessage();
    
        [DispId(3)] void clearChatMessage();
    }
    
    /// <summary>
    ///   <para>
    ///		Interface generated by importing type library ChatWidgetLib</para>
    /// </summary>
    [Guid("EC8F83E3-C999-410C-B67C-C2987B86C4EA")] [ComImport] [TypeLibType(4096)] [InterfaceType(2)]
    public interface _DChatWidgetEvents 
    {
        /// <summary>
        /// The connection point routes the widget's events to each sink by these dispatch IDs, 1
        /// for SendChatMessages and 2 for OnClickLogLink.
        /// </summary>
        [DispId(1)] void SendChatMessages([MarshalAs(UnmanagedType.BStr)] string body);
    
        [DispId(2)] void OnClickLogLink([MarshalAs(UnmanagedType.BStr)] string linkUrl);
    }
    
    /// <summary>Delegate Declaration</summary>
    [ComVisible(false)]    public delegate void _DChatWidgetEvents_SendChatMessagesEventHandler([MarshalAs(UnmanagedType.BStr)] string body);
    
    /// <summary>Delegate Declaration</summary>
    [ComVisible(false)]    public delegate void _DChatWidgetEvents_OnClickLogLinkEventHandler([MarshalAs(UnmanagedType.BStr)] string linkUrl);
    
    /// <summary>
    /// The methods and events have no managed body: the runtime sends method calls to the COM
    /// object, and event add and remove go to the provider named by ComEventInterface on
    /// _DChatWidgetEvents_Event.
    /// </summary>
    [Guid("E7636294-9891-45E3-B906-3782BCDEF604")] [ComImport() ] [ClassInterface(ClassInterfaceType.None)] [ComSourceInterfaces("ChatWidgetLib._DChatWidgetEvents\0\0" ) ] [TypeLibType( 34)]public class ChatWidgetClass : _DChatWidget, ChatWidget , _DChatWidgetEvents_Event
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void flushChatMessages([MarshalAs(UnmanagedType.BStr)] string userName, [MarshalAs(UnmanagedType.BStr)] string msgBody, [MarshalAs(UnmanagedType.BStr)] string timeString);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void clearHistoryMessage();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void clearChatMessage();

        public virtual extern event _DChatWidgetEvents_SendChatMessagesEventHandler SendChatMessages;

        public virtual extern event _DChatWidgetEvents_OnClickLogLinkEventHandler OnClickLogLink;
    }

    /// <summary>
    /// Shares _DChatWidget's interface ID, and the CoClass attribute lets code write new
    /// ChatWidget() to create a ChatWidgetClass instance.
    /// </summary>
    [Guid("F6254557-EC1E-480C-9D24-99452574F381")] [ComImport] [CoClass(typeof(ChatWidgetClass))]
    public interface ChatWidget : _DChatWidget, _DChatWidgetEvents_Event
    {
    }

    /// <summary>
    /// Ties this managed event interface to the COM source interface and to the provider class that
    /// does the add and remove work.
    /// </summary>
    [ComEventInterface(typeof(_DChatWidgetEvents), typeof(_DChatWidgetEvents_EventProvider))] [TypeLibType(16)] [ComVisible(false)]
    public interface _DChatWidgetEvents_Event
    {
        event _DChatWidgetEvents_SendChatMessagesEventHandler SendChatMessages;

        event _DChatWidgetEvents_OnClickLogLinkEventHandler OnClickLogLink;
    }

    sealed internal partial class _DChatWidgetEvents_EventProvider
    {
        /// <summary>
        /// Explicit implementations, so += and -= on the interface reach the add and remove methods
        /// above.
        /// </summary>
        event _DChatWidgetEvents_SendChatMessagesEventHandler _DChatWidgetEvents_Event.SendChatMessages
        {
            add { add_SendChatMessages(value); }
            remove { remove_SendChatMessages(value); }
        }

        event _DChatWidgetEvents_OnClickLogLinkEventHandler _DChatWidgetEvents_Event.OnClickLogLink
        {
            add { add_OnClickLogLink(value); }
            remove { remove_OnClickLogLink(value); }
        }

        /// <summary>
        /// Unadvises every stored sink and releases the connection point; exceptions during this
        /// teardown are caught and discarded, and the lock is still released.
        /// </summary>
        public void Finalize()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // Null means nothing was advised or the last remove already released it, so there
                // is nothing to tear down.
                if ((m_ConnectionPoint != null))
                {
                    foreach (_DChatWidgetEvents_SinkHelper helper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    m_aEventSinkHelpers.Clear();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }

}
