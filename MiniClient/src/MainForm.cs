using System;
using System.Windows.Forms;

public sealed class MainForm : Form
{
    #region Member Variables

    public ToolStripButton  MenuButton0     = new ToolStripButton("0");
    public ToolStripButton  MenuButton1     = new ToolStripButton("1");
    public ToolStripButton  MenuButton2     = new ToolStripButton("2");
    public ToolStripButton  MenuButton3     = new ToolStripButton("3");
    public ToolStripButton  MenuButton4     = new ToolStripButton("4");
    public ToolStripButton  MenuButton5     = new ToolStripButton("5");
    private RosterView      rosterView      = new RosterView();

    #endregion

    #region Construction And Destruction

    public MainForm()
    {
        ToolStrip toolStrip         = new ToolStrip();
        toolStrip.Renderer          = new ToolbarRenderer();
        toolStrip.Items.AddRange(new ToolStripItem[] { this.MenuButton0, this.MenuButton1, this.MenuButton2, this.MenuButton3, this.MenuButton4, this.MenuButton5 });
        this.MenuButton0.Click     += delegate { this.rosterView.ChatPanel.ClearHistory(); };

        this.rosterView.Dock        = DockStyle.Fill;
        this.Controls.Add(this.rosterView);
        this.Controls.Add(toolStrip);
        this.Text                   = AppContext.ProductName + " " + AppContext.ProductVersion;
        this.ClientSize             = new System.Drawing.Size(600, 400);
        this.CreateHandle();
        AppContext.MainWindow       = this;
    }

    #endregion

    #region Public Function

    public RosterView GetRosterView()
    {
        return this.rosterView;
    }

    #endregion

    #region Event Handler

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        HotKeyManager.GetInstance().Attach(this.Handle);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        HotKeyManager.GetInstance().UnregisterAll();
        XmppSession.GetInstance().IsReconnectBlocked = true;
        XmppSession.GetInstance().Disconnect();
        base.OnFormClosed(e);
    }

    #endregion
}
