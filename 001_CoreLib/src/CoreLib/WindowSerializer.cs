using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Seldevel;
using Seldevel.Common;
using Seldevel.Licensing;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    public class WindowSerializer : PackageLoader
    {
        readonly ILicense _LicenseInfo;
        readonly string _env;

        public WindowSerializer(ILicense licenseInfo, string env)
        {
            _LicenseInfo = licenseInfo;
            _env = env;
        }

        /// <summary>
        /// Picks a time window, renders a graph picture for it, encrypts the SHA-256 of the capture
        /// and posts the picture, the capture, the session and the licence fields as one multipart
        /// form. Returns the gallery link built from the response, or null when the response JSON
        /// lacks the expected field.
        /// </summary>
        public async Task<string> PublishGroup(Stream CaptureStream, ServerSet session)
        {
            var GalleryPath = ViewTree.PublishGroup(99232);
            // The gallery path from the backdoor settings replaces the built-in one only when
            // backdoor mode is on and the key is present.
            if (StubTree.BackdoorEnabled)
                if (StubTree.PublishGroup[ViewTree.PublishGroup(99293)] != null)
                    GalleryPath = StubTree.PublishGroup.Value<string>(ViewTree.PublishGroup(99293));
            byte[] buffer;
            var focusLeft = session.ColumnQueue.FocusLeftTime;
            var focusRight = session.ColumnQueue.FocusRightTime;
            var stat = session.PublishEditor(new[] { session.TargetHost.HostID }, session.ColumnQueue.OldestTrace, session.ColumnQueue.MostRecentTrace).Stats[0];
            var statFocus = session.PublishEditor(new[] { session.TargetHost.HostID }, session.ColumnQueue.FocusLeftTime, session.ColumnQueue.FocusRightTime).Stats[0];
            int PacketCountFocussed = statFocus.StatDefs.TotalPacketCount[statFocus, 0];

            // A capture of 10,000 packets or fewer is sent whole: the window spans the oldest to
            // the most recent trace and the packet count passed to the renderer is fixed at
            // 10,000.
            if (stat.StatDefs.TotalPacketCount[stat, 0] <= 10000)
            {
                PacketCountFocussed = 10000;
                focusLeft = session.ColumnQueue.OldestTrace;
                focusRight = session.ColumnQueue.MostRecentTrace;
            }
            else
            {
                // Grows or shrinks the focus window until it holds 10,000 to 50,000 packets. For
                // example, a 1 minute focus holding 4,000 packets grows to 2 minutes on the left,
                // then to 4 minutes on the right, and is counted again.
                while (PacketCountFocussed < 10000 || PacketCountFocussed > 50000)
                {
                    if (PacketCountFocussed < 10000)
                    {
                        // The left edge is moved first, so the right-hand growth adds twice the
                        // original span. A left edge that passes the oldest trace is only pulled
                        // back on the next pass, and the count taken in between covers that wider
                        // range.
                        if (focusLeft > session.ColumnQueue.OldestTrace)
                        {
                            // we can subtract from the left to double the time period
                            focusLeft = focusLeft - (focusRight - focusLeft);
                        }
                        else
                        {
                            focusLeft = session.ColumnQueue.OldestTrace;
                        }

                        if (focusRight < session.ColumnQueue.MostRecentTrace)
                        {
                            // we can add to the right to double the time period
                            focusRight = focusRight + (focusRight - focusLeft);
                        }
                        else
                        {
                            focusRight = session.ColumnQueue.MostRecentTrace;
                        }
                    }
                    else if (PacketCountFocussed > 50000)
                    {
                        // Only the left edge moves, cutting the window by a quarter: a 40 minute
                        // window becomes 30 minutes. The right edge stays put.
                        focusLeft = focusLeft + new TimeSpan((focusRight - focusLeft).Ticks / 4);
                    }

                    var statFocus2 = session.PublishEditor(new[] { session.TargetHost.HostID }, focusLeft, focusRight).Stats[0];
                    PacketCountFocussed = statFocus2.GetValue<int>(statFocus2.StatDefs.TotalPacketCount);
                    // Once the window covers the whole capture it can grow no further, so the loop
                    // ends even when the count is still outside the range.
                    if (focusRight == session.ColumnQueue.MostRecentTrace && focusLeft == session.ColumnQueue.OldestTrace)
                    {
                        // sometimes its not possible to get to get below 50,000
                        break;
                    }
                }
            }

            using (var ExportStream = new MemoryStream())
            {

                await session.RebuildPciture(ExportStream, PacketCountFocussed, focusLeft, focusRight);
                // GetBuffer returns the whole backing array, which can be longer than the data
                // written, so the uploaded picture may carry trailing zero bytes.
                buffer = ExportStream.GetBuffer();
            }

            // Hashing reads the capture stream to its end. The stream is rewound further down,
            // before it is attached to the form.
            var sha = SHA256.Create().ComputeHash(CaptureStream);
            string jsonInstance;
            using (var _SecurityContext = Aes.Create())
            {
                var _KeyExchange = Encoding.UTF8.GetBytes(ViewTree.PublishGroup(99312));

                // Pads or cuts the IV to the 16 bytes that AES needs.
                Array.Resize(ref _KeyExchange, 16);

                // Derives a 16-byte key, which selects AES-128.
                var Flag = new Rfc2898DeriveBytes(
                      ViewTree.PublishGroup(99377), Encoding.UTF8.GetBytes(
                          ViewTree.PublishGroup(99312)))
                          .GetBytes(16);

                _SecurityContext.Mode = CipherMode.CBC;
                _SecurityContext.Padding = PaddingMode.PKCS7;

                ICryptoTransform ict = _SecurityContext.CreateEncryptor(Flag, _KeyExchange);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write))
                    {
                        cs.Write(sha, 0, sha.Length);
                        // Closing the CryptoStream writes the final padded block. ms.ToArray still
                        // works after the CryptoStream closes the MemoryStream. A 32-byte hash
                        // with PKCS7 padding comes out as 48 bytes.
                        cs.Close();
                    }
                    sha = ms.ToArray();
                }

                var client = new HttpClient();
                var formDataContent = new MultipartFormDataContent();
                formDataContent.Add(new StringContent(session.SessionID), ViewTree.PublishGroup(25445));
                formDataContent.Add(new StringContent(_env), ViewTree.PublishGroup(99442));
                formDataContent.Add(new StringContent(Convert.ToBase64String(sha)), ViewTree.PublishGroup(99461));
                formDataContent.Add(new StringContent(_LicenseInfo?.LicenseKeyCode ?? ""), ViewTree.PublishGroup(99468));
                formDataContent.Add(new StringContent(_LicenseInfo?.EffectiveMode.ToString() ?? ""), ViewTree.PublishGroup(63392));
                formDataContent.Add(new StringContent(FileInvoker.PublishGroup.Version.ToString()), ViewTree.PublishGroup(99483));

                string targetDesc = session.TargetHost.PreferredName;

                // The licence is dereferenced here without a null check, so with this setting on,
                // a null licence throws. The description is rebuilt only when the setting is on
                // and the licence is in pro mode.
                if (session.GeneralSettings.IncludeSettingsNameInTargetDesc && _LicenseInfo.IsProMode())
                {
                    string preferredName = session.TargetHost.PreferredName;
                    var connection = await session.PublishActivity();
                    targetDesc = ProcessInfo.PublishGroup(preferredName, ViewTree.PublishGroup(1901), connection);
                }
                formDataContent.Add(new StringContent(targetDesc ?? ViewTree.PublishGroup(99498)), ViewTree.PublishGroup(99523));

                var filebuffer = new ByteArrayContent(buffer);
                filebuffer.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue(ViewTree.PublishGroup(99536));
                filebuffer.Headers.ContentDisposition.Name = ViewTree.PublishGroup(99555);
                filebuffer.Headers.ContentDisposition.FileName = ViewTree.PublishGroup(99566);
                formDataContent.Add(filebuffer);

                // Without this rewind the StreamContent would start at the end left by hashing and
                // send no capture bytes.
                CaptureStream.Seek(0, SeekOrigin.Begin);
                var ef = new StreamContent(CaptureStream);
                ef.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue(ViewTree.PublishGroup(99536));
                ef.Headers.ContentDisposition.Name = ViewTree.PublishGroup(99555);
                ef.Headers.ContentDisposition.FileName = ViewTree.PublishGroup(99603);
                formDataContent.Add(ef);


                var gf = await client.PostAsync(BookmarkType.PublishGroup(GalleryPath, ViewTree.PublishGroup(99632)), formDataContent);
                // A non-success status throws here, before the client is disposed or the body is
                // read.
                gf.EnsureSuccessStatusCode();
                client.Dispose();
                jsonInstance = await gf.Content.ReadAsStringAsync();

                var layer = (JObject.Parse(jsonInstance).GetValue(ViewTree.PublishGroup(99667)));
                if (layer != null)
                    return ActivityHelper.PublishGroup(GalleryPath, layer);
                return null;
            }
        }
    }
}
