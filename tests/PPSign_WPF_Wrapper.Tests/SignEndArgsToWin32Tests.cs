/*
 * Checks the JSON that SignEndArgsToWin32 yields for the parent program: ErrorCode as its number,
 * SessionId as a string, and each Signature field gathered into its own array.
 */
using Newtonsoft.Json;
using PdfSign;
using System;
using System.Collections.Generic;
using Xunit;

namespace PPSign_WPF_Wrapper.Tests
{
    public class SignEndArgsToWin32Tests
    {
        [Fact]
        public void JsonHoldsTheSignaturesAsParallelListsOrNull()
        {
            Guid id = Guid.NewGuid();
            var args = new SignEndArgs
            {
                ErrorCode = ErrorCode.OK,
                SessionId = id,
                Signatures = new List<Signature>
                {
                    new Signature { ImageFile = "f1", ImageData = "d1", ImageFeature = "x1" },
                    new Signature { ImageFile = "f2", ImageData = "d2", ImageFeature = "x2" },
                },
            };
            // The arrays keep the Signatures order, so index 1 of ImageFile, ImageData and
            // ImageFeature all belong to the second signature.
            Assert.Equal("{\"ErrorCode\":0,\"SessionId\":\"" + id + "\",\"ImageFile\":[\"f1\",\"f2\"],"
                + "\"ImageData\":[\"d1\",\"d2\"],\"ImageFeature\":[\"x1\",\"x2\"]}",
                JsonConvert.SerializeObject(new SignEndArgsToWin32(args)));

            // With null Signatures the three arrays serialize as null rather than as empty arrays.
            args = new SignEndArgs { ErrorCode = ErrorCode.ExecAppError, SessionId = id, Signatures = null };
            Assert.Equal("{\"ErrorCode\":1,\"SessionId\":\"" + id + "\",\"ImageFile\":null,\"ImageData\":null,\"ImageFeature\":null}",
                JsonConvert.SerializeObject(new SignEndArgsToWin32(args)));
        }
    }
}
