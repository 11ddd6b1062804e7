/*
 * Turns window messages into .NET events for a form. Device arrival and removal notifications are
 * reposted to the form's own queue as WM_LISTUP, and DeviceChangedEvent is raised when that
 * message comes back through WndProc. WM_MTAPI messages raise MTAPIEvent with the message's two
 * parameters. Every message, handled or not, is still passed on to the base form's WndProc.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MobileFileManager
{
public class MTAPIEventArgs : EventArgs
{
    public uint WPARAM;
    public uint LPARAM;
    public MTAPIEventArgs()
    {
    }
}
public class MTAPIForm : Form
{
    protected const uint WM_APP = 0x8000;
    /// <summary>
    /// Both IDs lie in the application-defined range that begins at WM_APP; as protected fields
    /// rather than constants, a derived form can reassign them.
    /// </summary>
    protected UInt32 WM_MTAPI = WM_APP;
    protected UInt32 WM_LISTUP = WM_APP+1;
    private const UInt32 WM_DEVICECHANGE = 0x0219;

    [DllImport("USER32.DLL")]
    // PostMessage()をインポート
    static extern int PostMessage(IntPtr handle, uint message, IntPtr wp, IntPtr lp);

    public delegate void MTAPIEventHandler(object sender, MTAPIEventArgs e);
    public delegate void DeviceChangedEventHandler(object sender, EventArgs e);
    public event MTAPIEventHandler MTAPIEvent;
    public event DeviceChangedEventHandler DeviceChangedEvent;

     protected override void WndProc(ref Message m)
     {
         MTAPIEventArgs e;
        if(m.Msg == WM_DEVICECHANGE)
        {
            if ((Int32)m.WParam == 0x00008000 || (Int32)m.WParam == 0x00008004)
            {
                // DBT_DEVICEARRIVALあるいはDBT_DEVICEREMOVECOMPLETE
                PostMessage(this.Handle, WM_LISTUP, m.WParam, m.LParam);
            }
        }
        else if (m.Msg == WM_MTAPI)
        {
            if (MTAPIEvent != null)
            {
                e = new MTAPIEventArgs();
                // Casting through int keeps the bit pattern, so a parameter of -1 arrives as
                // 0xFFFFFFFF.
                e.WPARAM = (uint)(int)m.WParam;
                e.LPARAM = (uint)(int)m.LParam;
                MTAPIEvent(this, e);
            }
        }
        else if (m.Msg == WM_LISTUP)
        {
            if (DeviceChangedEvent != null)
            {
                DeviceChangedEvent(this, new EventArgs());
            }
        }

        base.WndProc(ref m);
     }
}
}
