using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

internal static class AppContext
{
    #region Member Variables

    public static string        ProductName;
    public static string        ProductVersion;
    public static bool          DiscardChanges;
    public static MainForm      MainWindow;
    public static LoginDialog   LoginForm;

    public static readonly string UploadUrl      = ConfigurationManager.AppSettings["UploadUrl"];
    /// <summary>
    /// bool.Parse throws if the key is missing or not "true"/"false". That happens in the static
    /// initializer, so the first use of AppContext fails with TypeInitializationException.
    /// </summary>
    public static readonly bool   ExitOnConflict = bool.Parse(ConfigurationManager.AppSettings["ExitOnConflict"]);

    #endregion

    #region Public Function

    /// <summary>
    /// CreateDirectory does nothing if the folder exists, so every caller may assume the folder is
    /// present.
    /// </summary>
    public static string GetDataPath()
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiniClient");
        Directory.CreateDirectory(path);
        return path;
    }

    public static void WriteLog(string text)
    {
        // The type lock serialises appends from several threads within this process.
        lock (typeof(AppContext))
        {
            File.AppendAllText(Path.Combine(GetDataPath(), "MiniClient.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
        }
    }

    public static string HashPassword(string password)
    {
        using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
        {
            // Upper-case hex with dashes removed: 32 hash bytes give 64 characters.
            return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password))).Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Plain Base64 of the UTF-8 bytes; decoding it gives back the input.
    /// </summary>
    public static string EncodeToken(string text)
    {
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
    }

    public static void StartLink(string url)
    {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            // On Unix the URL is passed to xdg-open rather than to shell execute.
            Process.Start("xdg-open", url);
        }
        else
        {
            Process.Start(url);
        }
    }

    public static void ShowNotice(IWin32Window owner, string text, bool launchLogin)
    {
        WriteLog(text);
        MessageBox.Show(owner, text, ProductName);

        if (launchLogin)
        {
            // Starts a new copy of this executable; the current process keeps running.
            Process.Start(typeof(AppContext).Assembly.Location);
        }
    }

    #endregion
}
