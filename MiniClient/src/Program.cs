using System;
using System.Windows.Forms;
using System.Diagnostics;

static class Program
{
    #region Public Function

    /// <summary>
    /// 해당 응용 프로그램의 주 진입점입니다.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        AppContext.WriteLog(EncodedStrings.GetString( 1808694877 ));

        FileVersionInfo fileInfo
                                = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);

        AppContext.ProductName  = fileInfo.ProductName;
        int index               = fileInfo.ProductVersion.LastIndexOf('.');

        if (index > 0)
        {
            AppContext.ProductVersion
                                = fileInfo.ProductVersion.Substring(0, index);
        }

        // SQLite Open
        Database.GetInstance().Open();
        XmppSession.GetInstance().RegisterHandlers();

        LoginDialog  loginDialog = new LoginDialog();

        if( loginDialog.ShowDialog() == DialogResult.OK )
        {
            loginDialog.Dispose();
            Application.Run( new MainForm());
        }

        try
        {
            if( AppContext.DiscardChanges == false )
            {
                // Commit Transaction
                Database.GetInstance().CommitTransaction();
            }

            Database.GetInstance().EnsureSchema();
        }
        catch
        {
        }

        // SQLite Close
        Database.GetInstance().Close();
    }
    #endregion
}
