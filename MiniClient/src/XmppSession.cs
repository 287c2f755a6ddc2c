using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.protocol.extensions.ibb;
using agsXMPP.Xml.Dom;
using MiniClient;
using Message = agsXMPP.protocol.client.Message;
using Version = agsXMPP.protocol.iq.version.Version;

internal sealed class XmppSession
{
	private delegate void MessageDelegate(object sender, Message msg);

	private static XmppSession instance;

	private volatile bool isLoggedIn;

	private volatile int reconnectAttempts;

	private volatile bool isConflicted;

	public bool IsFirstLogin;

	public bool IsReconnectBlocked;

	private string userName = string.Empty;

	private string authToken = string.Empty;

	private string password = string.Empty;

	public XmppSession()
	{
	}

	public static XmppSession GetInstance()
	{
		if (instance == null)
		{
			instance = new XmppSession();
		}
		return instance;
	}

	public string GetUserName()
	{
		return userName;
	}

    public void SetPassword(string newPassword)
	{
		password = newPassword;
		authToken = BuildAuthToken();
	}

	public string GetAuthToken()
	{
		return authToken;
	}

	private string BuildAuthToken()
	{
		string hashedPassword = AppContext.HashPassword(password);
		string tokenSource = string.Format(EncodedStrings.GetString(1808695168), userName, hashedPassword);
		return AppContext.EncodeToken(tokenSource);
	}

	public void RegisterHandlers()
	{
		Session.GetInstance().AddAuthErrorHandler(OnAuthError);
		Session.GetInstance().AddLoginHandler(OnLogin);
		Session.GetInstance().AddMessageHandler(OnMessageReceived);
		Session.GetInstance().AddCloseHandler(OnConnectionLost);
		Session.GetInstance().AddErrorHandler(OnError);
	}

	public void Connect(string user, string userPassword)
	{
		string jid = string.Format(EncodedStrings.GetString(1808695264), user, EncodedStrings.GetString(1808695282));
		Session.GetInstance().Open(jid, userPassword, EncodedStrings.GetString(1808679832), 5222, 10, false);
		userName = user;
		password = userPassword;
	}

	public void Disconnect()
	{
		Session.GetInstance().Close();
	}

	public void CloseStream()
	{
		Session.GetInstance().EndStream();
	}

	private void CompleteLogin()
	{
		AppContext.LoginForm.SaveCredentials(userName, password);
		AppContext.LoginForm.DialogResult = DialogResult.OK;
		AppContext.LoginForm.Close();
		AppContext.LoginForm = null;
	}

	private void ShowLoginError(object text)
	{
		AppContext.LoginForm.StatusLabel.Text = text.ToString();
		AppContext.LoginForm.ErrorPanel.Visible = true;
		AppContext.LoginForm.ProgressBar.Visible = false;
		AppContext.LoginForm.ProgressBar.Style = ProgressBarStyle.Blocks;
		AppContext.LoginForm.LoginButton.Enabled = true;
		AppContext.LoginForm.InputPanel.Enabled = true;
	}

	private void NotifyLoggedIn()
	{
		AppContext.MainWindow.GetRosterView().OnLoggedIn();
	}

	private void OnLogin(object sender)
	{
		isLoggedIn = true;
		reconnectAttempts = 0;
		authToken = BuildAuthToken();
		if (AppContext.LoginForm != null)
		{
			AppContext.LoginForm.Invoke(new MethodInvoker(CompleteLogin));
		}
		Session.GetInstance().AddRoomMessageHandler(OnRoomMessage);
		Session.GetInstance().AddRoomPresenceHandler(OnRoomPresence);
		Session.GetInstance().AddIqHandler(OnIq);
		while (AppContext.MainWindow == null || AppContext.MainWindow.GetRosterView() == null)
		{
			Thread.Sleep(1000);
		}
		AppContext.MainWindow.GetRosterView().Invoke(new MethodInvoker(NotifyLoggedIn));
		CloseStream();
		Session.GetInstance().AddReadXmlHandler(OnConflictError);
	}

	private void OnAuthError(object sender, Element element)
	{
		if (AppContext.LoginForm != null)
		{
			AppContext.LoginForm.Invoke(new WaitCallback(ShowLoginError), new object[1]
			{
				EncodedStrings.GetString(1808695260)
			});
		}
		isLoggedIn = false;
	}

	public void OnMessageReceived(object sender, Message message)
	{
		if (message.Type == MessageType.error || message.Type == MessageType.groupchat)
		{
			return;
		}
		if (AppContext.MainWindow.InvokeRequired)
		{
			AppContext.MainWindow.BeginInvoke(new MessageDelegate(OnMessageReceived), new object[2]
			{
				sender,
				message
			});
			return;
		}
		AppContext.MainWindow.GetRosterView().RefreshView();
		if (message.HasTag(typeof(StockMessage)))
		{
			AppContext.MainWindow.GetRosterView().ShowStockMessage(message);
			return;
		}
		if (message.HasTag(typeof(Data)))
		{
			return;
		}
		if (message.Body != null && message.From != null && !string.IsNullOrEmpty(message.From.User))
		{
			AppContext.MainWindow.GetRosterView().ShowChatMessage(message);
		}
	}

	private void ShowStatus(object text)
	{
		AppContext.MainWindow.GetRosterView().ShowStatus(text.ToString());
	}

	public void Reconnect()
	{
		isLoggedIn = false;
		AppContext.MainWindow.GetRosterView().Invoke(new WaitCallback(ShowStatus), new object[1]
		{
			EncodedStrings.GetString(1808695097)
		});
		Session.GetInstance().Reset();
		RegisterHandlers();
		ThreadPool.QueueUserWorkItem(ReconnectLoop);
	}

	private void ReconnectLoop(object state)
	{
		while (!isLoggedIn)
		{
			reconnectAttempts++;
			if (reconnectAttempts > 10)
			{
				AppContext.MainWindow.GetRosterView().Invoke(new WaitCallback(ShowStatus), new object[1]
				{
					EncodedStrings.GetString(1808695060)
				});
				break;
			}
			AppContext.MainWindow.GetRosterView().Invoke(new WaitCallback(ShowStatus), new object[1]
			{
				string.Format(EncodedStrings.GetString(1808693407), reconnectAttempts)
			});
			Connect(userName, password);
			Thread.Sleep(15000);
		}
	}

	private void OnError(object sender, Exception exception)
	{
		if (AppContext.LoginForm != null)
		{
			AppContext.LoginForm.Invoke(new WaitCallback(ShowLoginError), new object[1]
			{
				EncodedStrings.GetString(1808693490)
			});
		}
		else if (isLoggedIn)
		{
			Reconnect();
		}
	}

	public void OnConflictError(object sender, string xml)
	{
		if (AppContext.ExitOnConflict && xml.Contains(EncodedStrings.GetString(1808693463)))
		{
			isConflicted = true;
			if (AppContext.MainWindow.InvokeRequired)
			{
				AppContext.MainWindow.Invoke(new XmlHandler(OnConflictError), sender, xml);
				return;
			}
			AppContext.ShowNotice(null, EncodedStrings.GetString(1808693288), launchLogin: true);
			Application.Exit();
		}
	}

	public void OnConnectionLost(object sender)
	{
		if (AppContext.LoginForm != null)
		{
			AppContext.LoginForm.Invoke(new WaitCallback(ShowLoginError), new object[1]
			{
				EncodedStrings.GetString(1808693269)
			});
		}
		else if (!isConflicted && isLoggedIn && !IsReconnectBlocked)
		{
			Reconnect();
		}
	}

	private void OnRoomMessage(object sender, Message message, object data)
	{
		if (message.HasTag(typeof(StockMessage)) && message.Type != MessageType.groupchat)
		{
			return;
		}
		if (AppContext.MainWindow.InvokeRequired)
		{
			AppContext.MainWindow.BeginInvoke(new MessageCB(OnRoomMessage), sender, message, data);
		}
		else
		{
			AppContext.MainWindow.GetRosterView().ShowRoomMessage(message);
			AppContext.MainWindow.GetRosterView().RefreshView();
		}
	}

	private void OnRoomPresence(object sender, Presence presence, object data)
	{
		if (presence.MucUser == null)
		{
			return;
		}
		if (AppContext.MainWindow.InvokeRequired)
		{
			AppContext.MainWindow.BeginInvoke(new PresenceCB(OnRoomPresence), sender, presence, data);
			return;
		}
		if (presence.MucUser.Status != null && (int)presence.MucUser.Status.Code == 307 && (presence.MucUser.Item.Jid == null ? presence.From.Resource == userName : presence.MucUser.Item.Jid.Equals(Session.GetInstance().GetMyJid())))
		{
			AppContext.ShowNotice(null, EncodedStrings.GetString(1808693364), launchLogin: true);
			Application.Exit();
		}
		else
		{
			if (presence.Type == PresenceType.unavailable)
			{
				AppContext.MainWindow.GetRosterView().RemoveOccupant(presence);
			}
			else if (presence.Type == PresenceType.available)
			{
				AppContext.MainWindow.GetRosterView().AddOccupant(presence);
			}
			AppContext.MainWindow.GetRosterView().RefreshView();
		}
	}

	private void OnIq(object sender, IQ iq)
	{
		if (iq.Query == null)
		{
			return;
		}
		Element query = iq.Query;
		if (query.GetType() == typeof(Version) && iq.Type == IqType.get)
		{
			Version version = query as Version;
			iq.SwitchDirection();
			iq.Type = IqType.result;
			version.Name = EncodedStrings.GetString(1808693681);
			version.Ver = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
			version.Os = Environment.OSVersion.ToString();
			Session.GetInstance().Send(iq);
		}
	}
}
