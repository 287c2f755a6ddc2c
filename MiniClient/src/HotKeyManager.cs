using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using System.Collections;

public sealed class HotKeyManager : IMessageFilter
{
    [DllImport("user32.dll")]
    public static extern uint RegisterHotKey(IntPtr hwnd,uint id,uint fsModifiers,uint vk);
    [DllImport("user32.dll")]
    public static extern uint UnregisterHotKey(IntPtr hwnd,uint id);
    [DllImport("kernel32.dll")]
    public static extern uint GlobalAddAtom(string lpString);
    [DllImport("kernel32.dll")]
    public static extern uint GlobalDeleteAtom(uint nAtom);

    #region Member Variables

    private Hashtable       hotKeyNames     = new Hashtable();
    private IntPtr          Handle;
    private static HotKeyManager
                            singleton;

    #endregion

    #region Construction And Destruction

    public HotKeyManager()
    {
    }

    #endregion

    #region Public Function

    public static HotKeyManager GetInstance()
    {
        if (singleton == null)
        {
            singleton = new HotKeyManager();
        }

        return singleton;
    }

    public void Attach( IntPtr handle )
    {
        Handle  = handle;
        Application.AddMessageFilter( this );

        AddHotKey((int)Keys.A, (int)Keys.Control | (int)Keys.Shift, EncodedStrings.GetString( 1808692868 ));
        AddHotKey((int)Keys.A, (int)Keys.Control | (int)Keys.Shift | (int)Keys.Alt, EncodedStrings.GetString( 1808692868 ));
    }

    public int AddHotKey(int key, int modifiers, string name)
    {
        modifiers = modifiers >> 16;

        int hotKeyModifiers = 0;

        // Alt
        if ((modifiers & 4) > 0)
        {
            hotKeyModifiers |= 1;
        }

        // Control
        if ((modifiers & 2) > 0)
        {
            hotKeyModifiers |= 2;
        }

        if ((modifiers & 8) > 0)
        {
            hotKeyModifiers |= 8;
        }

        // Shift
        if ((modifiers & 1) > 0)
        {
            hotKeyModifiers |= 4;
        }

        uint atom           = GlobalAddAtom(Guid.NewGuid().ToString());

        RegisterHotKey( Handle, atom, (uint)hotKeyModifiers, (uint)key);

        hotKeyNames[atom]   = name;

        return (int)atom;
    }

    public void UnregisterAll()
    {
        try
        {
            foreach (uint atom in hotKeyNames.Keys)
            {
                UnregisterHotKey( Handle, atom);
                GlobalDeleteAtom(atom);
            }
        }
        catch
        {
        }
    }

    public void RemoveHotKey( string name )
    {
        try
        {
            foreach (uint atom in hotKeyNames.Keys)
            {
                if (hotKeyNames[atom].Equals(name))
                {
                    UnregisterHotKey( Handle, atom);
                    GlobalDeleteAtom(atom);
                    hotKeyNames.Remove(atom);
                    break;
                }
            }
        }
        catch
        {
        }
    }

    public bool PreFilterMessage(ref Message msg)
    {
        Keys keyPressed             = (Keys)(int)msg.WParam & Keys.KeyCode;

        if (msg.Msg == 0x100) //WM_KEYDOWN
        {
            if ((Control.ModifierKeys & Keys.Control) > 0)
            {
                switch (keyPressed)
                {
                    case Keys.D0 : AppContext.MainWindow.MenuButton0.PerformClick(); break;
                    case Keys.D1 : AppContext.MainWindow.MenuButton1.PerformClick(); break;
                    case Keys.D2 : AppContext.MainWindow.MenuButton2.PerformClick(); break;
                    case Keys.D3 : AppContext.MainWindow.MenuButton3.PerformClick(); break;
                    case Keys.D4 : AppContext.MainWindow.MenuButton4.PerformClick(); break;
                    case Keys.D5 : AppContext.MainWindow.MenuButton5.PerformClick(); break;
                }
            }
        }

        if (msg.Msg == 0x0312) //WM_HOTKEY
        {
            uint atom           = (uint)(int)msg.WParam;

            if (hotKeyNames[atom] != null)
            {
                if (EncodedStrings.GetString( 1808683269 ).Equals(hotKeyNames[atom]))
                {
                    if (AppContext.MainWindow.Visible)
                    {
                        AppContext.MainWindow.Hide();
                    }
                    else
                    {
                        AppContext.MainWindow.Show();
                    }
                }
                else if( EncodedStrings.GetString( 1808692868 ).Equals( hotKeyNames[ atom ] ))
                {
                    Process.Start(AppContext.GetDataPath() + EncodedStrings.GetString( 1808685021 ) + EncodedStrings.GetString( 1808692885 ));
                }
            }
        }

        return false;
    }
    #endregion
}
