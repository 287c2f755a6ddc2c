// Stand-in for the ChatWidget ActiveX control off Windows: a history above an input line; a pasted image is kept as images/<id>.png in the data folder.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace ChatWidgetLib
{
    public class ChatWidgetControl : UserControl, _DChatWidget
    {
        #region Member Variables

        public readonly RichTextBox History = new RichTextBox();
        public readonly TextBox InputBox = new TextBox();
        internal _DChatWidgetEvents Sink;

        #endregion

        #region Construction And Destruction

        public ChatWidgetControl()
        {
            this.History.ReadOnly = true;
            this.History.BackColor = System.Drawing.SystemColors.Window;
            this.History.DetectUrls = true;
            this.History.Dock = DockStyle.Fill;
            this.History.LinkClicked += this.History_LinkClicked;
            this.InputBox.Dock = DockStyle.Bottom;
            this.InputBox.KeyDown += this.InputBox_KeyDown;
            this.Controls.Add(this.History);
            this.Controls.Add(this.InputBox);
        }

        #endregion

        #region Member Function

        public void flushChatMessages(string userName, string msgBody, string timeString)
        {
            this.History.AppendText(userName + " " + timeString + ": " + msgBody + "\n");
        }

        public void clearHistoryMessage()
        {
            this.History.Clear();
        }

        public void clearChatMessage()
        {
            this.InputBox.Clear();
        }

        #endregion

        #region Event Handler

        private void History_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            if (this.Sink != null)
            {
                this.Sink.OnClickLogLink(e.LinkText);
            }
        }

        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && this.Sink != null)
            {
                e.SuppressKeyPress = true;
                this.Sink.SendChatMessages(this.InputBox.Text);
            }
            else if (e.KeyData == (Keys.Control | Keys.V) && Clipboard.ContainsImage())
            {
                e.SuppressKeyPress = true;
                string id = Guid.NewGuid().ToString("N");
                string path = Path.Combine(AppContext.GetDataPath(), "images", id + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                ((Bitmap)Clipboard.GetDataObject().GetData(DataFormats.Bitmap)).Save(path, ImageFormat.Png);
                this.InputBox.SelectedText = "[img:" + id + "]";
            }
        }

        #endregion
    }
}
