/*
 * A hidden control that joins the Win32 clipboard viewer chain when it is constructed. Each time
 * the chain reports a change, it raises ClipboardChanged with the current clipboard contents. It
 * passes chain messages on to the next viewer it has stored. The constructor registers the window,
 * WndProc keeps nextClipboardViewer current, and Dispose unlinks the window.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace drariZa
{
    [DefaultEvent("ClipboardChanged")]
    public class ClipboardMonitor : Control
    {
        private const int WM_DRAWCLIPBOARD = 0x0308;
        private const int WM_CHANGECBCHAIN = 0x030D;

        private IntPtr nextClipboardViewer;

        [DllImport("User32.dll")]
        protected static extern int SetClipboardViewer(int hWndNewViewer);

        [DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool ChangeClipboardChain(
            IntPtr hWndRemove,  // handle to window to remove
            IntPtr hWndNewNext  // handle to next window
        );

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SendMessage(
            IntPtr hwnd,
            int wMsg,
            IntPtr wParam,
            IntPtr lParam
        );

        public event EventHandler<ClipboardChangedEventArgs> ClipboardChanged;

        public ClipboardMonitor()
        {
            this.Visible = false;
            // Reading Handle creates the window here. SetClipboardViewer returns the viewer that
            // was first in the chain before this one, and that is where this window forwards
            // messages.
            nextClipboardViewer = (IntPtr)SetClipboardViewer((int)Handle);
        }

        protected override void Dispose(bool disposing)
        {
            if (IsHandleCreated)
            {
                // Only a created handle can have been registered, so the chain is told to link
                // around this window to nextClipboardViewer.
                ChangeClipboardChain(this.Handle, nextClipboardViewer);
            }
            base.Dispose(disposing);
        }
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_DRAWCLIPBOARD:

                    OnClipboardChanged();
                    // Forwarding after raising the event keeps later viewers in the chain
                    // notified.
                    SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                    break;

                case WM_CHANGECBCHAIN:
                    // WParam is the window leaving the chain and LParam is its successor. If the
                    // leaving window is our next link, we adopt its successor; otherwise the
                    // message travels on down the chain.
                    if (m.WParam == nextClipboardViewer)
                        nextClipboardViewer = m.LParam;
                    else
                        SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void OnClipboardChanged()
        {
            // An exception from reading the clipboard or from a subscriber is shown in a message
            // box instead of propagating out of WndProc.
            try
            {
                IDataObject iData = Clipboard.GetDataObject();

                if (ClipboardChanged != null)
                {
                    ClipboardChanged(this, new ClipboardChangedEventArgs(iData));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }

    public class ClipboardChangedEventArgs : EventArgs
    {
        public readonly IDataObject DataObject;

        public ClipboardChangedEventArgs(IDataObject dataObject)
        {
            DataObject = dataObject;
        }
    }
}
