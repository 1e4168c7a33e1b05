/*
 * Flattens a PdfSign.SignEndArgs into public fields that MainWindow serializes to JSON for the
 * native parent window.
 */
using System;
using System.Collections.Generic;

namespace PPSign_WPF_Wrapper
{
    public class SignEndArgsToWin32
    {
        public PdfSign.ErrorCode ErrorCode;
        public Guid SessionId;
        public List<string> ImageFile;
        public List<string> ImageData;
        public List<string> ImageFeature;

        public SignEndArgsToWin32(PdfSign.SignEndArgs args)
        {
            this.ErrorCode = args.ErrorCode;
            this.SessionId = args.SessionId;
            // Each signature adds one entry to all three lists, so index i of each list belongs to
            // the same signature; with null Signatures the lists stay null.
            if(args.Signatures != null)
            {
                ImageFile = new List<string>();
                ImageData = new List<string>();
                ImageFeature = new List<string>();
                foreach(var item in args.Signatures)
                {
                    ImageFile.Add(item.ImageFile);
                    ImageData.Add(item.ImageData);
                    ImageFeature.Add(item.ImageFeature);
                }
            }
        }
    }

}
