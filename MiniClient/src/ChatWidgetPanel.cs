using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

public sealed class ChatWidgetPanel : UserControl
{
    #region Member Variables

    private ResultEventHandler        resultHandler    = null;
    private System.ComponentModel.IContainer components;
    private AxChatWidgetLib.AxChatWidget chatWidget;

    #endregion

    #region Construction And Destruction

    public ChatWidgetPanel()
    {
        this.InitializeComponent();
    }

    #endregion

    #region Member Function

    /// <summary>
    /// Lock-free add: the loop retries until no other thread replaced the field between the read
    /// and the CompareExchange.
    /// </summary>
    public void AddMessageSent( ResultEventHandler handler )
    {
        ResultEventHandler current;
        ResultEventHandler initial;
        current = this.resultHandler;
        do
        {
            initial = current;
            ResultEventHandler value = (ResultEventHandler)Delegate.Combine(initial, handler);
            // If another thread changed the field, the newer value comes back and the next pass
            // combines from it.
            current = System.Threading.Interlocked.CompareExchange<ResultEventHandler>(ref this.resultHandler, value, initial);
        }
        while (current != initial);
    }

    /// <summary>
    /// Same retry scheme as AddMessageSent; removing a handler that is not present leaves the list
    /// unchanged.
    /// </summary>
    public void RemoveMessageSent( ResultEventHandler handler )
    {
        ResultEventHandler current;
        ResultEventHandler initial;
        current = this.resultHandler;
        do
        {
            initial = current;
            ResultEventHandler value = (ResultEventHandler)Delegate.Remove(initial, handler);
            current = System.Threading.Interlocked.CompareExchange<ResultEventHandler>(ref this.resultHandler, value, initial);
        }
        while (current != initial);
    }

    public void ClearHistory() 
    {
        this.chatWidget.clearHistoryMessage();
    }

    /// <summary>
    /// Only groupchat and chat messages get a sender. Other types, or an empty sender, are dropped.
    /// The time comes from the message tag, then the delay stamp, then the current time. Any
    /// exception is swallowed, so a bad message is simply not shown.
    /// </summary>
    public void DisplayMessage( agsXMPP.protocol.client.Message message ) 
    {
        try
        {
            string sender = string.Empty;

            if( message.Type == agsXMPP.protocol.client.MessageType.groupchat )
            {
                sender = message.From.Resource;
            }
            else if( message.Type == agsXMPP.protocol.client.MessageType.chat )
            {
                sender = message.From.User;
            }

            if( string.IsNullOrEmpty( sender ) )
            {
                return;
            }

            string time = message.GetTag( EncodedStrings.GetString( 1808679498 ) );
            if (string.IsNullOrEmpty(time))
            {
                if( message.XDelay == null )
                {
                    time = DateTime.Now.ToString( EncodedStrings.GetString( 1808683975 ) );
                }
                else
                {
                    time = message.XDelay.Stamp.ToString( EncodedStrings.GetString( 1808681058 ) );
                }
            }

            this.DisplayChatMessage(
                                    sender,
                                    message.Body,
                                    time
                                  );
        }
        catch
        {
        }
    }

    public void ClearChatMessages() 
    {
        this.chatWidget.clearChatMessage();
    }
    
    /// <summary>
    /// Bodies matching the pattern go through RecvImage. Others are wrapped in one of two templates
    /// chosen by sender. Exceptions are swallowed.
    /// </summary>
    public void DisplayChatMessage(string sender, string body, string time)
    {
        try
        {
            time = EncodedStrings.GetString( 1808679515 ) + time;

            if (System.Text.RegularExpressions.Regex.IsMatch(body, EncodedStrings.GetString( 1808679849 ) ))
            {
                this.chatWidget.flushChatMessages(sender, this.RecvImage(body), time);
            }
            else
            {
                string text;
                if (sender == EncodedStrings.GetString( 1808679812 ) || sender == EncodedStrings.GetString( 1808679832 ))
                {
                    text = string.Format(EncodedStrings.GetString( 1808679915 ), body);
                }
                else
                {
                    text = string.Format(EncodedStrings.GetString( 1808679682 ), body);
                }
                this.chatWidget.flushChatMessages(sender, text, time);
            }

        }
        catch
        {
        }
    }

    #endregion

    #region Event Handler

    private void chatWidget_OnClickLogLink(object sender, AxChatWidgetLib._DChatWidgetEvents_OnClickLogLinkEvent e)
    {
        AppContext.StartLink( e.linkUrl );
    }        

    /// <summary>
    /// Nothing is built when no handler is attached, and a body that is empty after trimming is not
    /// reported.
    /// </summary>
    private void chatWidget_SendChatMessages(object sender, AxChatWidgetLib._DChatWidgetEvents_SendChatMessagesEvent e)
    {
        if( this.resultHandler == null )
        {
            return;
        }

        try
        {
            // Embedded images are uploaded here before the message is raised, so this event waits
            // on HTTP.
            string body = TrimImageBase64Tag(e.body);

            if( string.IsNullOrEmpty( body ) )
            {
                return;
            }

            ChatMessage message = new ChatMessage();
            message.text = body;
            message.time = DateTime.Now.ToLongTimeString();
            this.resultHandler.Invoke( this, message );
        }
        catch( Exception )
        {
        }    
    }

    #endregion

    #region Public Function

    /// <summary>
    /// For each image match, uploads the local file named by group 1 and swaps its tag for one
    /// built from the server reply. Then every URL matching neither the first pattern nor UploadUrl
    /// is replaced. UploadUrl is used as a regex, so its metacharacters act as pattern syntax.
    /// </summary>
    private static string TrimImageBase64Tag(string body)
    {
        string text               = body;
        System.Text.RegularExpressions.Regex imageRegex
                                      = new System.Text.RegularExpressions.Regex( 
                                                                                    EncodedStrings.GetString( 1808694457 ), 
                                                                                    System.Text.RegularExpressions.RegexOptions.Multiline
                                                                                );
        foreach (System.Text.RegularExpressions.Match match in imageRegex.Matches(body))
        {
            if( match.Success )
            {
                string imageId  = match.Groups[ 1 ].Value;
                System.Net.CookieContainer cookies
                                = new System.Net.CookieContainer();

                System.Collections.Specialized.NameValueCollection parameters
                                = new System.Collections.Specialized.NameValueCollection();
                parameters[ EncodedStrings.GetString( 1808694421 ) ]
                                = Session.GetInstance().GetEmployeeInfo().User;

                // Returns an empty string without sending when the local image file is missing.
                string httpMessage      = ChatWidgetPanel.SendHttpPostFile(
                                                                    imageId,
                                                                    AppContext.UploadUrl + EncodedStrings.GetString( 1808694503 ), 
                                                                    EncodedStrings.GetString( 1808694485 ), 
                                                                    EncodedStrings.GetString( 1808694308 ),
                                                                    parameters, 
                                                                    cookies
                                                                );
                text = text.Replace(
                                        string.Format( EncodedStrings.GetString( 1808694322 ), imageId),
                                        string.Format( EncodedStrings.GetString( 1808694293 ), httpMessage)
                                    );
            }
        }

        string             urlPattern    = EncodedStrings.GetString( 1808694396 );
        System.Text.RegularExpressions.MatchCollection urlMatches
                                         = System.Text.RegularExpressions.Regex.Matches( text, urlPattern, System.Text.RegularExpressions.RegexOptions.Multiline );

        foreach (System.Text.RegularExpressions.Match urlMatch in urlMatches)
        {
            string url                    = urlMatch.Groups[1].Value;
            if (false == System.Text.RegularExpressions.Regex.IsMatch(url, EncodedStrings.GetString( 1808694719 )) &&
                false == System.Text.RegularExpressions.Regex.IsMatch(url, AppContext.UploadUrl))
            {
                text = text.Replace(url, EncodedStrings.GetString( 1808694682 ));
            }
        }

        return text;
    }

    /// <summary>
    /// Uses a cached local copy under either of two extensions; otherwise downloads the image and
    /// saves it. Any failure returns the original body unchanged.
    /// </summary>
    private string RecvImage(string body)
    {
        string text = body;

        try
        {
            string pattern                      = EncodedStrings.GetString( 1808694672 );
            System.Text.RegularExpressions.Regex imageRegex
                                                = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Multiline);
            foreach (System.Text.RegularExpressions.Match match in imageRegex.Matches(body))
            {
                string imageUrl                 = match.Groups[1].Value;
                string imageName                = System.IO.Path.GetFileNameWithoutExtension(imageUrl);
                string localPath                = string.Format(EncodedStrings.GetString( 1808694727 ), AppContext.GetDataPath(), imageName);

                if (System.IO.File.Exists(localPath + EncodedStrings.GetString( 1808694739 )))
                {
                    text = text.Replace(match.Value, string.Format( EncodedStrings.GetString( 1808694322 ), imageName));
                }
                else if (System.IO.File.Exists(localPath + EncodedStrings.GetString( 1808694568 )))
                {
                    text = text.Replace(match.Value, string.Format( EncodedStrings.GetString( 1808694589 ), imageName));
                }
                else
                {
                    string directory            = System.IO.Path.GetDirectoryName(localPath);

                    if (System.IO.Directory.Exists(directory) == false)
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }

                    string savePath             = localPath + EncodedStrings.GetString( 1808694568 );
                    // The tag is replaced before the download. If the download throws, the catch
                    // restores body, which also discards replacements made for earlier images.
                    text                        = text.Replace(
                                                                match.Value, 
                                                                string.Format( EncodedStrings.GetString( 1808694589 ), imageName)
                                                              );

                    System.Net.HttpWebRequest request
                                                = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(imageUrl);
                    // Both timeouts are in milliseconds: 10000 is 10 seconds.
                    request.Timeout             = 10000;
                    request.ReadWriteTimeout    = 10000;
                    System.Net.HttpWebResponse response
                                                = (System.Net.HttpWebResponse)request.GetResponse();

                    System.IO.Stream stream     = response.GetResponseStream();
                    System.Drawing.Bitmap bitmap
                                                = new System.Drawing.Bitmap(stream);
                    bitmap.Save(savePath);
                    stream.Flush();
                    stream.Close();
                }
            }
        }
        catch
        {
            text = body;
        }

        return text;
    }

    /// <summary>
    /// Sends a multipart POST: header, the image re-encoded as JPEG, then the closing boundary.
    /// Blank fieldName and fileType fall back to defaults.
    /// </summary>
    private static string SendHttpPostFile(string fileName, string href, string fieldName, string fileType, System.Collections.Specialized.NameValueCollection parameters, System.Net.CookieContainer cc)
    {
        if (fieldName == null || fieldName.Length == 0)
        {
            fieldName                   = EncodedStrings.GetString( 1808694528 );
        }

        if (fileType == null || fileType.Length == 0)
        {
            fileType                    = EncodedStrings.GetString( 1808694549 );
        }

        string queryString             = EncodedStrings.GetString( 1808694646 );
        
        if (parameters != null)
        {
            foreach (string key in parameters.Keys)
            {
                queryString += key + EncodedStrings.GetString( 1808685013 ) + parameters.Get(key) + EncodedStrings.GetString( 1808694606 );
            }
        }

        Uri uri                        = new Uri(href + queryString);
        // Built from the current ticks, so each call gets a different boundary.
        string boundary                 = EncodedStrings.GetString( 1808694598 ) + DateTime.Now.Ticks.ToString( EncodedStrings.GetString( 1808694613 ) );
        System.Net.HttpWebRequest request
                                        = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
        request.CookieContainer        = cc;
        request.ContentType            = EncodedStrings.GetString( 1808694957 ) + boundary;
        request.Method                 = EncodedStrings.GetString( 1808694920 );

        System.Text.StringBuilder header
                                        = new System.Text.StringBuilder();
        header.Append(EncodedStrings.GetString( 1808694941 ));
        header.Append(boundary);
        header.Append(EncodedStrings.GetString( 1808694932 ));
        header.Append(EncodedStrings.GetString( 1808695019 ) + fieldName + EncodedStrings.GetString( 1808695006 ) + fileName + EncodedStrings.GetString( 1808694568 ) + EncodedStrings.GetString( 1808694826 ) + EncodedStrings.GetString( 1808694932 ) + EncodedStrings.GetString( 1808694818 ) + fileType + EncodedStrings.GetString( 1808694932 ) + EncodedStrings.GetString( 1808694932 ));

        string postHeader               = header.ToString();
        byte[] postHeaderBytes          = System.Text.Encoding.UTF8.GetBytes(postHeader);
        byte[] boundaryBytes            = System.Text.Encoding.ASCII.GetBytes(EncodedStrings.GetString( 1808694797 ) + boundary + EncodedStrings.GetString( 1808694932 ));

        string imagePath                = string.Format(EncodedStrings.GetString( 1808694727 ), AppContext.GetDataPath(), fileName) + EncodedStrings.GetString( 1808694739 );

        if (false == System.IO.File.Exists(imagePath))
        {
            return string.Empty;
        }

        System.Drawing.Bitmap bitmap     
                                        = new System.Drawing.Bitmap(imagePath);
        System.IO.MemoryStream imgStream 
                                        = new System.IO.MemoryStream();
        // The image is re-encoded as JPEG, so the upload size is the re-encoded size, not the file
        // size.
        bitmap.Save(imgStream, System.Drawing.Imaging.ImageFormat.Jpeg);
        imgStream.Seek(0, System.IO.SeekOrigin.Begin);

        // Header, image and closing boundary written below must add up to exactly this many bytes.
        long length                    = postHeaderBytes.Length + imgStream.Length + boundaryBytes.Length;
        request.ContentLength          = length;

        System.IO.Stream requestStream  = request.GetRequestStream();
        requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
        // The buffer is never larger than the image; for an empty image, Read returns 0 at once.
        byte[] buffer                   = new byte[System.Math.Min(4096, (int)imgStream.Length)];
        int bytesRead                   = 0;

        while ((bytesRead = imgStream.Read(buffer, 0, buffer.Length)) != 0)
        {
            requestStream.Write(buffer, 0, bytesRead);
        }

        bitmap.Dispose();
        imgStream.Close();

        requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
        System.Net.WebResponse response = request.GetResponse();
        System.IO.Stream responseStream = response.GetResponseStream();
        System.IO.StreamReader reader   = new System.IO.StreamReader(responseStream);
        string result                   = reader.ReadToEnd();
        reader.Close();

        return result;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources
            = new System.ComponentModel.ComponentResourceManager( typeof( ChatWidgetPanel ));
        this.chatWidget = new AxChatWidgetLib.AxChatWidget();
        ((System.ComponentModel.ISupportInitialize)(this.chatWidget)).BeginInit();
        this.SuspendLayout();
        // 
        // axChatWidget
        // 
        this.chatWidget.Dock = System.Windows.Forms.DockStyle.Fill;
        this.chatWidget.Enabled = true;
        this.chatWidget.Location = new System.Drawing.Point(0, 0);
        this.chatWidget.Name = EncodedStrings.GetString( 1808694786 );
        this.chatWidget.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject(EncodedStrings.GetString( 1808694895 ))));
        this.chatWidget.Size = new System.Drawing.Size(413, 280);
        this.chatWidget.TabIndex = 0;
        this.chatWidget.SendChatMessages += new AxChatWidgetLib._DChatWidgetEvents_SendChatMessagesEventHandler(this.chatWidget_SendChatMessages);
        this.chatWidget.OnClickLogLink += new AxChatWidgetLib._DChatWidgetEvents_OnClickLogLinkEventHandler(this.chatWidget_OnClickLogLink);
        // 
        // ChatWidgetPanel
        // 
        this.BorderStyle    = BorderStyle.FixedSingle;
        this.Controls.Add(this.chatWidget);
        this.Name           = EncodedStrings.GetString( 1808694899 );
        this.Size           = new System.Drawing.Size(413, 280);
        ((System.ComponentModel.ISupportInitialize)(this.chatWidget)).EndInit();
        this.ResumeLayout(false);

    }

    #endregion
}
