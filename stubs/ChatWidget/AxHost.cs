// Stand-in for AxHost off Windows (Mono hosts no ActiveX): hosts the managed ChatWidgetControl instead.
using System.ComponentModel;
using ChatWidgetLib;

namespace System.Windows.Forms
{
    public abstract class AxHost : Control, ISupportInitialize
    {
        #region Member Variables

        private ChatWidgetControl ocx;

        #endregion

        #region Construction And Destruction

        protected AxHost(string clsid)
        {
        }

        #endregion

        #region Nested Types

        [AttributeUsage(AttributeTargets.Class)]
        public sealed class ClsidAttribute : Attribute
        {
            public ClsidAttribute(string clsid)
            {
            }
        }

        public enum ActiveXInvokeKind
        {
            MethodInvoke,
            PropertyGet,
            PropertySet
        }

        public class InvalidActiveXStateException : Exception
        {
            public InvalidActiveXStateException(string name, ActiveXInvokeKind kind)
                : base(name + ": control not created (" + kind + ")")
            {
            }
        }

        public class ConnectionPointCookie
        {
            private ChatWidgetControl source;

            public ConnectionPointCookie(object source, object sink, Type eventInterface)
            {
                this.source = (ChatWidgetControl)source;
                this.source.Sink = (_DChatWidgetEvents)sink;
            }

            public void Disconnect()
            {
                this.source.Sink = null;
            }
        }

        public class State
        {
        }

        #endregion

        #region Member Function

        public State OcxState { get; set; }

        protected object GetOcx()
        {
            return this.ocx;
        }

        protected virtual void AttachInterfaces()
        {
        }

        protected virtual void CreateSink()
        {
        }

        protected virtual void DetachSink()
        {
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (this.ocx == null)
            {
                this.ocx = new ChatWidgetControl();
                this.ocx.Dock = DockStyle.Fill;
                this.Controls.Add(this.ocx);
            }
            this.AttachInterfaces();
            this.CreateSink();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            this.DetachSink();
            base.OnHandleDestroyed(e);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        #endregion
    }
}
