/*
 * A hidden, message-only window that bridges a native parent window and the PdfSign signing client
 * through window messages. On SourceInitialized it hooks WndProc and registers its private and
 * uninstall messages. It then posts its handle and the client's initialization result to the
 * parent and subscribes to SignEnd. Commands arrive as the private message with a PdfWparam in
 * wParam, or as WM_COPYDATA with it in dwData. Result codes go back as posted ReturnCode messages,
 * while strings and sign results go back through synchronous WM_COPYDATA.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PPSign_WPF_Wrapper
{
    /// <summary>
    /// Sent to the parent as wParam of the private message, or as dwData when a sign result is
    /// delivered by WM_COPYDATA.
    /// </summary>
    public enum PdfReturnWparam
    {
        GetHandle,
        ReturnCode,
        SignEnd,
        AppClosed,
    }

    /// <summary>
    /// These values travel as plain integers, so reordering members changes what each number means.
    /// </summary>
    public enum PdfWparam
    {
        GetVersionStr,
        GetSerial,
        StartSign,
        SetLogoImage,
        Abort,
        CloseApp,
        ClearCurrentFingerprint
    }

    /// <summary>
    /// Interaction logic for WrapperMainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        const string CLOSE_MESSAGE = "PPLD1000_Uninstall";
        const string MY_MESSAGE = "PP_PPSign_WPF_Wrapper";
        uint closeMsg;
        PdfSign.DeviceType type;
        string logo;
        HwndSource hwndSource;
        IntPtr myHandle;
        readonly IntPtr win32parent;
        uint messageId;
        PdfSign.PdfSignClient signClient;

        /// <summary>
        /// Only stores arguments and wires events; the handle, hook and SDK setup wait for
        /// SourceInitialized, when the native window exists.
        /// </summary>
        internal MainWindow(IntPtr parent, PdfSign.DeviceType type, string logo)
        {
            InitializeComponent();
            this.win32parent = parent;
            this.type = type;
            this.logo = logo;

            //register events
            this.SourceInitialized += MainWindow_SourceInitialized;
            this.Closing += MainWindow_Closing;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "MainWindow_SourceInitialized()...");
            WindowInteropHelper helper = new WindowInteropHelper(this);
            //Get handle, and do subclassing
            myHandle = helper.EnsureHandle();
            // Reparenting to HWND_MESSAGE makes this a message-only window: it is never shown but
            // still receives messages sent to its handle.
            hwndSource = HwndSource.FromHwnd(myHandle);
            if(hwndSource != null)
            {
                hwndSource.AddHook(WndProc);
                Win32.SetParent(myHandle, (IntPtr)Win32.HWND_MESSAGE);
            }
            // RegisterWindowMessage returns the same id for the same string in every process, so
            // both ids match whatever the parent registers with these names.
            closeMsg = Win32.RegisterWindowMessage(CLOSE_MESSAGE);

            messageId = Win32.RegisterWindowMessage(MY_MESSAGE);
            //send my handle to parent dll
            Win32.PostMessage(win32parent, messageId, (ushort)PdfReturnWparam.GetHandle, (int)myHandle);
            Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "Send my handle to parent dll " + win32parent.ToString());

            signClient = new PdfSign.PdfSignClient();
            //init PPSign SDK
            var iRes = signClient.PPLD1000_Initial(type, logo);
            // The initialization result is posted whether or not it succeeded. On failure the
            // window closes, which ends ShowDialog in App.
            Win32.PostMessage(win32parent, messageId, (ushort)PdfReturnWparam.ReturnCode, (int)iRes);
            if(iRes != PdfSign.ErrorCode.OK)
            {
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SUB_FUNC, "PPLD1000_Initial() fail with code: " + iRes.ToString());
                this.Close();
            }
            signClient.SignEnd += SignClient_SignEnd;
            Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "MainWindow_SourceInitialized()... done.");
        }
        private void SignClient_SignEnd(object sender, PdfSign.SignEndArgs e)
        {
            SendSignEndStructure(e);
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unhooks WndProc and posts AppClosed, which is the parent's signal that this window
            // is going away.
            hwndSource.RemoveHook(WndProc);
            Win32.PostMessage(win32parent, messageId, (ushort)PdfReturnWparam.AppClosed, 0);
        }

        /// <summary>
        /// Returns IntPtr.Zero and never sets handled, so WPF keeps processing every message after
        /// this hook.
        /// </summary>
        private IntPtr WndProc(IntPtr hWindow, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == messageId)
            {
                PdfSign.ErrorCode res;
                PdfWparam wParamType = (PdfWparam)wParam.ToInt32();
                switch(wParamType)
                {
                    // These two carry payloads and are handled only in the WM_COPYDATA branch
                    // below, so the plain message ignores them.
                    case PdfWparam.StartSign:
                    case PdfWparam.SetLogoImage:
                        break;
                    // Strings are returned through WM_COPYDATA tagged with the same command code
                    // instead of as a ReturnCode.
                    case PdfWparam.GetVersionStr:
                        string strVersion = signClient.PPLD1000_GetVersion();
                        SendStructure(wParamType, strVersion);
                        break;
                    case PdfWparam.GetSerial:
                        string serial = signClient.PPLD1000_GetSerial();
                        SendStructure(wParamType, serial);
                        break;
                    case PdfWparam.Abort:
                        res = signClient.PPLD1000_Abort();
                        Win32.PostMessage(win32parent, messageId, (ushort)PdfReturnWparam.ReturnCode, (int)res);
                        break;
                    case PdfWparam.CloseApp:
                        // The result is reported before closing; the close then also posts
                        // AppClosed through MainWindow_Closing.
                        res = signClient.PPLD1000_UnInitial();
                        Win32.PostMessage(win32parent, messageId, (ushort)PdfReturnWparam.ReturnCode, (int)res);
                        this.Close();
                        break;
                    case PdfWparam.ClearCurrentFingerprint:
                        res = signClient.PPLD1000_ClearCurrentFingerprint();
                        Win32.PostMessage(win32parent, messageId, (ushort)PdfReturnWparam.ReturnCode, (int)res);
                        break;
                    default:
                        Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SUB_FUNC, "Unknown wParam=" + wParamType.ToString());
                        break;
                }
            }

            if(msg == Win32.WM_COPYDATA)
            {
                PdfSign.ErrorCode res = PdfSign.ErrorCode.ExecAppError;
                // lParam points to the sender's COPYDATASTRUCT, valid only while this message is
                // handled. res starts as ExecAppError, which is what an unknown type reports.
                Win32.COPYDATASTRUCT cds = (Win32.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.COPYDATASTRUCT));

                PdfWparam wParamType = (PdfWparam)cds.dwData.ToInt32();
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "Got WM_COPYDATA, type is: " + wParamType.ToString());

                if(wParamType == PdfWparam.StartSign)
                {
                    res = signClient.PPLD1000_StartSign(DataToSignParam(cds.lpData));
                }
                else if(wParamType == PdfWparam.SetLogoImage)
                {
                    // lpData is read as a null-terminated UTF-16 path.
                    string file = Marshal.PtrToStringUni(cds.lpData);
                    res = signClient.PPLD1000_SetLogoImage(file);
                }
                else
                {
                    Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SUB_FUNC, "Unknown WM_COPYDATA param=" + wParamType.ToString());
                }
                Win32.PostMessage(win32parent, messageId, (ushort)PdfReturnWparam.ReturnCode, (int)res);
            }
            else if(msg == closeMsg)
            {
                // The registered uninstall message uninitializes the client if it exists and
                // closes the window.
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SUB_FUNC, "Get uninstall message, will close.");
                signClient?.PPLD1000_UnInitial();
                this.Close();
            }
            return IntPtr.Zero;
        }

        private void SendStructure(PdfWparam param, string data)
        {
            try
            {
                // A null value becomes empty so that Length and the marshaling below work.
                if(string.IsNullOrEmpty(data))
                {
                    data = string.Empty;
                }
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "SendStructure data=" + data);
                Win32.COPYDATASTRUCT_STRING cds = new Win32.COPYDATASTRUCT_STRING();
                cds.dwData = new IntPtr((int)param);
                cds.lpData = data;
                // cbData counts the terminating null: "1.0" gives (3 + 1) * 2 = 8 bytes with the
                // two-byte system character size. SendMessage waits until the parent has handled
                // the data, so the string stays valid during the call.
                cds.cbData = (data.Length + 1) * Marshal.SystemDefaultCharSize;
                Win32.SendMessage(win32parent, Win32.WM_COPYDATA, myHandle, ref cds);
            }
            catch(Exception ex)
            {
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SERIOUS_ERROR, "SendStructure error: " + ex);
            }
        }

        private void SendSignEndStructure(PdfSign.SignEndArgs data)
        {
            SignEndArgsToWin32 args = new SignEndArgsToWin32(data);
            try
            {
                // The sign result is sent as JSON text tagged SignEnd, and its session id tells
                // the parent which StartSign it answers.
                string strData = Newtonsoft.Json.JsonConvert.SerializeObject(args);
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, "SendSignEndStructure sessionId=" + args.SessionId.ToString());
                Win32.COPYDATASTRUCT_STRING cds = new Win32.COPYDATASTRUCT_STRING();
                cds.dwData = new IntPtr((int)PdfReturnWparam.SignEnd);
                cds.lpData = strData;
                cds.cbData = (strData.Length + 1) * Marshal.SystemDefaultCharSize;
                Win32.SendMessage(win32parent, Win32.WM_COPYDATA, myHandle, ref cds);
            }
            catch(Exception ex)
            {
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SERIOUS_ERROR, "SendSignEndStructure error: " + ex);
            }
        }

        /// <summary>
        /// Copies the native SIGN_PARAM at lpData into a SignParam, reading ten fingerprint colors
        /// and rebuilding each color from R, G and B with full alpha. Any failure is logged and
        /// yields null, and that null is what PPLD1000_StartSign then receives.
        /// </summary>
        static PdfSign.SignParam DataToSignParam(IntPtr lpData)
        {
            try
            {
                Win32.SIGN_PARAM data = (Win32.SIGN_PARAM)Marshal.PtrToStructure(lpData, typeof(Win32.SIGN_PARAM));

                int size = Marshal.SizeOf(data);
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, string.Format("param size = {0}", size));

                var color_array = new System.Collections.Generic.List<System.Drawing.Color>();
                for(int i = 0; i < 10; ++i)
                {
                    var win32Color = data.FingerPrintColors[i];
                    var sysColor = System.Drawing.Color.FromArgb(win32Color.R, win32Color.G, win32Color.B);
                    color_array.Add(sysColor);
                    Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, $"param color[{i}] = {sysColor}");
                }

                PdfSign.SignParam param = new PdfSign.SignParam
                {
                    InputFile = data.InputFile,
                    OutputFile = data.OutputFile,
                    Password = data.Password,
                    StrokeThickness = data.StrokeThickness,
                    StrokeColor = System.Drawing.Color.FromArgb(data.StrokeColor.R, data.StrokeColor.G, data.StrokeColor.B),
                    FingerprintColors = color_array,
                    SessionId = data.SessionId,
                    ShowSignRect = data.ShowSignRect,
                    InputFileType = data.InputFileType,
                    EnableDateTimeInfo = data.EnableDateTimeInfo,
                };
                // Only "***" marks that a password was given; the password itself is not written
                // to the log here.
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_TRACE_LOG, $"DataToSignParam(): SessionId={param.SessionId}, Input={param.InputFile}, Output={param.OutputFile}, PW={(string.IsNullOrEmpty(param.Password) ? "" : "***")}, StrokeThickness={param.StrokeThickness}.");
                return param;
            }
            catch(Exception ex)
            {
                Logger.WriteLog("Wrapper", LOG_LEVEL.LL_SERIOUS_ERROR, "DataToSignParam() error: " + ex);
                return null;
            }
        }
    }
}
