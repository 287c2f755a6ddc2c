using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.Xml.Dom;
using MiniClient.Settings;

public sealed class LoginDialog : Form
{
    #region Member Variables

    public Panel            InputPanel      = new Panel();
    public Panel            ErrorPanel      = new Panel();
    public Label            StatusLabel     = new Label();
    public ProgressBar      ProgressBar     = new ProgressBar();
    public Button           LoginButton     = new Button();
    public TextBox          UserBox         = new TextBox();
    public TextBox          PasswordBox     = new TextBox();

    private static readonly string settingsPath = Path.Combine(AppContext.GetDataPath(), "login.xml");

    #endregion

    #region Construction And Destruction

    public LoginDialog()
    {
        this.Text                   = AppContext.ProductName;
        this.ClientSize             = new Size(260, 150);
        this.FormBorderStyle        = FormBorderStyle.FixedDialog;
        this.AcceptButton           = this.LoginButton;

        this.UserBox.SetBounds(10, 10, 240, 20);
        this.PasswordBox.SetBounds(10, 40, 240, 20);
        this.PasswordBox.UseSystemPasswordChar = true;
        this.InputPanel.SetBounds(0, 0, 260, 70);
        this.InputPanel.Controls.AddRange(new Control[] { this.UserBox, this.PasswordBox });

        this.LoginButton.SetBounds(175, 75, 75, 25);
        this.LoginButton.Text       = "OK";
        this.LoginButton.Click     += new EventHandler(this.LoginButton_Click);
        this.ProgressBar.SetBounds(10, 78, 155, 20);
        this.ProgressBar.Visible    = false;

        this.StatusLabel.Dock       = DockStyle.Fill;
        this.StatusLabel.ForeColor  = Color.Red;
        this.ErrorPanel.SetBounds(0, 110, 260, 40);
        this.ErrorPanel.Controls.Add(this.StatusLabel);
        this.ErrorPanel.Visible     = false;

        this.Controls.AddRange(new Control[] { this.InputPanel, this.LoginButton, this.ProgressBar, this.ErrorPanel });

        if (File.Exists(settingsPath))
        {
            Login login             = (Login)Element.Parse(File.ReadAllText(settingsPath));
            this.UserBox.Text       = login.Jid.User;
            this.PasswordBox.Text   = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(login.Password), null, DataProtectionScope.CurrentUser));
        }

        AppContext.LoginForm        = this;
    }

    #endregion

    #region Public Function

    public void SaveCredentials(string user, string password)
    {
        Login login     = new Login();
        login.Jid       = new Jid(string.Format(EncodedStrings.GetString(1808695264), user, EncodedStrings.GetString(1808695282)));
        login.Password  = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        login.Resource  = EncodedStrings.GetString(1808679832);
        login.Priority  = 10;
        login.Port      = 5222;
        login.Ssl       = false;
        File.WriteAllText(settingsPath, login.ToString());
    }

    #endregion

    #region Event Handler

    private void LoginButton_Click(object sender, EventArgs e)
    {
        this.InputPanel.Enabled     = false;
        this.LoginButton.Enabled    = false;
        this.ErrorPanel.Visible     = false;
        this.ProgressBar.Style      = ProgressBarStyle.Marquee;
        this.ProgressBar.Visible    = true;
        XmppSession.GetInstance().Connect(this.UserBox.Text, this.PasswordBox.Text);
    }

    #endregion
}
