/*
 * Forwards the first command-line argument to a running myPBX process in the current user session.
 * Main decides whether to trace, using a per-user registry value first and a machine-wide one as
 * fallback, and then picks a target process. It stores that process id and the argument in static
 * fields and starts enumerating top-level windows. EnumWindowsCb reads those fields, finds the
 * window titled "pelvovo myPBX" owned by that process, and sends it the text. The exit code is 1
 * with no argument and 0 otherwise, whether or not a window was found.
 */
using pelvovo.Common;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Text;


namespace pelvovo.myPBXDial
{
    public class myPBXDial
    {

        public const string handlerTel = "tel";
        public const string handlerIm = "im";
        public const string handlerSip = "sip";
        public const string handlerSips = "sips";
        public const string handlerPhone = "phone";

        public static string[] handlers = { handlerIm, handlerSip, handlerTel, handlerSips, handlerPhone };

        /// <summary>
        /// Main sets these before calling EnumWindows because the callback reads the target process
        /// and the text from here, not from its parameters.
        /// </summary>
        static int prcId = 0;
        static string text = "";
        static ITrace trace = null;

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return 1;
            }
            // -1 means not set. A missing key leaves rk null, and that exception is swallowed, as
            // is the one from a non-integer value, so -1 stays. The machine-wide key is then read,
            // with 0 as its default.
            int traceEnabled = -1;
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\pelvovo\\myPBX");
                traceEnabled = (int)rk.GetValue("traceEnabled", -1);
            }
            catch (Exception)
            {
            }
            if (traceEnabled == -1)
            {
                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\pelvovo\\myPBX");
                    traceEnabled = (int)rk.GetValue("traceEnabled", 0);
                }
                catch (Exception)
                {
                }
            }
            // Only the value 1 turns on file tracing.
            trace = traceEnabled == 1 ? (ITrace)new FileTrace("\\pelvovo\\myPBX", "traceDial") : new NullTrace();
            var mpbx = Process.GetProcessesByName("myPBX");
            Process processUsed = null;
            var mySessionId = Process.GetCurrentProcess().SessionId;
            foreach (var prc in mpbx)
            {
                try
                {
                    // If reading any property throws, the exception is traced and that process is
                    // never chosen, because the assignment comes after the trace call.
                    if (prc.SessionId != mySessionId) continue;
                    trace.Trace("Possible process found: prcId={0} prcName={1} prcMachineName={2} prcMainWindow='{3}' prcHandle={4} file='{5}' version={6}",
                            prc.Id, prc.ProcessName, prc.MachineName, prc.MainWindowTitle, prc.Handle, prc.MainModule.FileName, prc.MainModule.FileVersionInfo.FileVersion);
                    if (processUsed == null)
                    {
                        processUsed = prc;
                    }
                    else
                    {
                        // The first match is kept unless it has no main window title and a later
                        // one has one.
                        if (processUsed.MainWindowTitle == "" && prc.MainWindowTitle != "")
                        {
                            processUsed = prc;
                        }
                    }
                }
                catch (Exception ex1)
                {
                    trace.Trace("Exception: {0}", ex1.ToString());
                }
            }
            if (processUsed != null)
            {
                trace.Trace("Used process for dialed '{0}': prcId={1} prcName={2} prcMachineName={3} prcMainWindow='{4}' prcHandle={5} file='{6}' version={7}",
                        args[0], processUsed.Id, processUsed.ProcessName, processUsed.MachineName, processUsed.MainWindowTitle, processUsed.Handle, processUsed.MainModule.FileName, processUsed.MainModule.FileVersionInfo.FileVersion);
                prcId = processUsed.Id;
                text = args[0];
                User32.EnumWindows(EnumWindowsCb, new IntPtr(processUsed.Id));
            }
            trace.Close();
            return 0;
        }

        static bool EnumWindowsCb(int hwnd, int processId)
        {
            int length = User32.GetWindowTextLength(new IntPtr(hwnd));
            // The test uses the real length, and the post-increment then adds room for the
            // terminating null: a 13-character title gets capacity 14.
            if (length++ > 0)
            {
                StringBuilder t = new StringBuilder(length);
                User32.GetWindowText(new IntPtr(hwnd), t, t.Capacity);
                User32.GetWindowThreadProcessId(new IntPtr(hwnd), out int ownerId);
                if (ownerId == prcId && t.ToString() == "pelvovo myPBX")
                {
                    trace.Trace("Window for dialed '{0}' found: prcId {1}", text, processId);
                    User32.SendStringMessage(hwnd, text, 0);
                    // Returning false stops the enumeration, so the text is sent to one window
                    // only.
                    return false;
                }
            }
            return true;
        }

    }
}
