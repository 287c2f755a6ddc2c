// Stand-in for the clipboard off Windows: Mono's X11 clipboard gives no bitmaps back, so images come from xclip.
using System.Diagnostics;
using System.IO;

namespace System.Windows.Forms
{
    internal static class Clipboard
    {
        public static bool ContainsImage()
        {
            return GetDataObject().GetDataPresent(DataFormats.Bitmap);
        }

        public static IDataObject GetDataObject()
        {
            ProcessStartInfo start = new ProcessStartInfo("xclip", "-selection clipboard -t image/png -o") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            MemoryStream image = new MemoryStream();
            using (Process xclip = Process.Start(start))
            {
                xclip.StandardOutput.BaseStream.CopyTo(image);
                xclip.WaitForExit();
                return xclip.ExitCode == 0 && image.Length > 0 ? new DataObject(DataFormats.Bitmap, new Drawing.Bitmap(image)) : new DataObject();
            }
        }
    }
}
