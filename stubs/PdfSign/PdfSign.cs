// Stand-in for the signature pad's PDF-signing SDK: the device and its SDK are not part of this
// repository. It keeps only the members the wrapper calls and answers from its own small state;
// no pad is driven and the "signed" document is a copy of the input.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace PdfSign
{
    /// <summary>
    /// The two device types that the parent chooses with -type=0 or -type=1.
    /// </summary>
    public enum DeviceType
    {
        Type0 = 0,
        Type1 = 1,
    }

    public enum ErrorCode
    {
        OK = 0,
        ExecAppError,
    }

    public class SignParam
    {
        public string InputFile { get; set; }
        public string OutputFile { get; set; }
        public string Password { get; set; }
        public int StrokeThickness { get; set; }
        public Color StrokeColor { get; set; }
        public List<Color> FingerprintColors { get; set; }
        public Guid SessionId { get; set; }
        public bool ShowSignRect { get; set; }
        public int InputFileType { get; set; }
        public bool EnableDateTimeInfo { get; set; }
    }

    public class Signature
    {
        public string ImageFile { get; set; }
        public string ImageData { get; set; }
        public string ImageFeature { get; set; }
    }

    public class SignEndArgs : EventArgs
    {
        public ErrorCode ErrorCode { get; set; }
        public Guid SessionId { get; set; }
        public List<Signature> Signatures { get; set; }
    }

    public class PdfSignClient
    {
        bool initialised;

        public event EventHandler<SignEndArgs> SignEnd;

        public ErrorCode PPLD1000_Initial(DeviceType type, string logo)
        {
            initialised = true;
            return ErrorCode.OK;
        }

        public ErrorCode PPLD1000_UnInitial()
        {
            initialised = false;
            return ErrorCode.OK;
        }

        public string PPLD1000_GetVersion()
        {
            return typeof(PdfSignClient).Assembly.GetName().Version.ToString();
        }

        public string PPLD1000_GetSerial()
        {
            return "PdfSign stand-in, no device";
        }

        /// <summary>
        /// The stand-in signs by copying InputFile to OutputFile, then raises SignEnd before it
        /// returns.
        /// </summary>
        public ErrorCode PPLD1000_StartSign(SignParam param)
        {
            if(!initialised || param == null || !File.Exists(param.InputFile))
            {
                return ErrorCode.ExecAppError;
            }
            try
            {
                File.Copy(param.InputFile, param.OutputFile, true);
            }
            catch(Exception)
            {
                return ErrorCode.ExecAppError;
            }
            SignEnd?.Invoke(this, new SignEndArgs { ErrorCode = ErrorCode.OK, SessionId = param.SessionId, Signatures = new List<Signature>() });
            return ErrorCode.OK;
        }

        public ErrorCode PPLD1000_SetLogoImage(string file)
        {
            return File.Exists(file) ? ErrorCode.OK : ErrorCode.ExecAppError;
        }

        public ErrorCode PPLD1000_Abort()
        {
            return initialised ? ErrorCode.OK : ErrorCode.ExecAppError;
        }

        public ErrorCode PPLD1000_ClearCurrentFingerprint()
        {
            return initialised ? ErrorCode.OK : ErrorCode.ExecAppError;
        }
    }
}
