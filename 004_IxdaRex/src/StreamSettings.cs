/*
 * Checks the server for a newer version and decides whether to show an update dialog. PublishGroup
 * fills a VersionCheck with the license, settings object and flags, then awaits CheckAsync.
 * CheckAsync posts to the URL from BuildCheckUrl, stores the JSON reply in the settings, and may
 * set newVersionDetected. PublishGroup then reads that state to pick a message and show a
 * NetworkDictionary dialog. A forced check (ignoreNotifyMethodSetting) skips the notify-method
 * gates, and it is the only path that can return true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CoreLib;
using Newtonsoft.Json;
using IxdaRex.WPF;
using Seldevel.Licensing;
using Seldevel.Settings;
using Newtonsoft.Json.Linq;
using Utils;

namespace IxdaRex
{
    public static class StreamSettings
    {
        private const string FreeLicenseCode = "f";
        private const string StandardLicenseCode = "s";
        private const string ProLicenseCode = "p";
        private const string LegacyLicenseCode = "l";

        public static async Task<bool> PublishGroup(ToolbarHelper chatSettings, ILicense license,
            bool ignoreNotifyMethodSetting)
        {
            var checker = new VersionCheck();
            checker.license = license;
            checker.ignoreNotifyMethodSetting = ignoreNotifyMethodSetting;
            checker.chatSettings = chatSettings;
            checker.results = null;
            checker.newVersionDetected = false;

            // CheckAsync swallows every failure, so after this await, results is either the parsed
            // reply or null.
            await checker.CheckAsync();

            // The check has already run and updated the settings before this test, so a Never
            // setting still records the latest reply; it only suppresses the dialog.
            if (!checker.ignoreNotifyMethodSetting && checker.chatSettings.NotifyVersionMethod == NotifyVersionMethod.Never)
                return false;
            // A null result means the post, the 8 second timeout or the parse failed. A forced
            // check throws instead of reusing old data. An automatic check falls back to the reply
            // stored by an earlier run, or an empty XmlFile if that cannot be parsed.
            if (checker.results == null)
            {
                if (checker.ignoreNotifyMethodSetting)
                    throw new Exception(MemoryConverter.PublishGroup(54841));
                else
                {
                    try
                    {
                        checker.results =
                            JsonConvert.DeserializeObject<XmlFile>(
                                checker.chatSettings.LastVersioncheckResults);
                    }
                    catch
                    {
                        checker.results = new XmlFile();
                    }
                }
            }
            bool versionNewer = false;
            // UpdateNeeded from the reply is tested against two fixed strings, and a match with
            // either counts as an update.
            if (checker.results != null)
                versionNewer = VectorSerializer.PublishGroup(checker.results.UpdateNeeded, MemoryConverter.PublishGroup(55071)) ||
                               VectorSerializer.PublishGroup(checker.results.UpdateNeeded, MemoryConverter.PublishGroup(55078));
            if (versionNewer)
            {
                // On an automatic check the dialog appears only in NextVersion mode with a new
                // version seen in this run, or in Normal mode when the
                // DelayVersionNotificationTill test against the current UTC time holds. When
                // CheckAsync detects a new version, it has already switched the mode to Normal and
                // set the delay one minute in the past.
                if (!checker.ignoreNotifyMethodSetting && !(checker.chatSettings.NotifyVersionMethod == NotifyVersionMethod.NextVersion &&
                                      checker.newVersionDetected) &&
                    !(checker.chatSettings.NotifyVersionMethod == NotifyVersionMethod.Normal &&
                      StoreInvokerSymbolDictionary.PublishGroup(checker.chatSettings.DelayVersionNotificationTill,
                          DateTime.UtcNow)))
                    return false;

                // EligibilityDate is scaled by 1000 as a long before conversion, so 1600000000
                // becomes 1600000000000.
                var eligibilityDate = SelectionContextSymbolDictionary.DisableDatabase(checker.results.EligibilityDate*1000L);
                // Free or missing licenses get FreeMessage. Paid licenses get ValidMessage when
                // they have a subscription or pass the MaintenanceGoodThrough tests, and
                // ExpiredMessage otherwise.
                String s = checker.results.FreeMessage;
                if (checker.license != null && !checker.license.IsFreeMode())
                {
                    bool currentVersion = checker.license.IsSubscription ||
                                          WindowResolverSymbolDictionary.PublishGroup(checker.license.MaintenanceGoodThrough,
                                              default(DateTime));
                    if (!currentVersion)
                        currentVersion =
                            PluginLoaderSymbolDictionary.PublishGroup(checker.license.MaintenanceGoodThrough,
                                eligibilityDate);

                    s = currentVersion ? checker.results.ValidMessage : checker.results.ExpiredMessage;
                }
                // A reply missing the chosen message field aborts with an exception rather than
                // opening an empty dialog.
                if (s == null)
                    throw new Exception(MemoryConverter.PublishGroup(55091));

                if (!checker.ignoreNotifyMethodSetting)
                    await Task.Delay(TimeSpan.FromSeconds(1.0));
                var notSubscribed = new NetworkDictionary(s, checker.results.DownloadUrl, checker.chatSettings);
                notSubscribed.ShowDialog();
            }
            else
            {
                // results cannot be null here, because a forced check with no result threw
                // earlier. Only a forced check reports "no update" to the user, with a fallback
                // text when ValidMessage is null.
                if (checker.ignoreNotifyMethodSetting)
                {
                    MessageBoxResult errorResult = MessageBox.Show(
                        checker.results.ValidMessage ?? MemoryConverter.PublishGroup(55152), ServerInvoker.AppName,
                        MessageBoxButton.OK);
                    return true;
                }
            }

            // Every other path returns false, including the ones that showed the update dialog.
            return false;
        }

        /// <summary>
        /// Chooses a mode string from the license: a default value for free or missing licenses,
        /// one of two trial values picked by EntitledMode, or an entitled value. A license that is
        /// neither in trial nor entitled keeps the default.
        /// </summary>
        private static string BuildCheckUrl(ILicense license)
        {
            string mode = MemoryConverter.PublishGroup(32492);
            if (license != null && !license.IsFreeMode())
            {
                if (license.ActiveTrial)
                    mode = license.EntitledMode == LicenseStatusMode.Standard
                        ? MemoryConverter.PublishGroup(12126)
                        : MemoryConverter.PublishGroup(32495);
                else if (license.Entitled)
                    mode = MemoryConverter.PublishGroup(32498);
            }
            string version = Uri.EscapeDataString(FileInvoker.ProductInfo.AboutInfo.Version.ToString());
            // The base address comes from configuration, with ConfigEventArgs.namesCount used when
            // the key is absent.
            string baseUrl = StubTree.PublishGroup.Value<string>(MemoryConverter.PublishGroup(32501)) ?? ConfigEventArgs.namesCount;
            // The split is at the first '?' only, so an existing query survives and is appended
            // last. For example "x/y/?k=v" gives base "x/y" (trailing slash trimmed) and query
            // "k=v"; with no '?' the query is empty.
            string[] parts = baseUrl.Split(new[] { '?' }, 2);
            baseUrl = parts[0].TrimEnd('/');
            string query = parts.Length > 1 ? parts[1] : "";
            return String.Concat(baseUrl, MemoryConverter.PublishGroup(11152), mode,
                MemoryConverter.PublishGroup(32532), version, MemoryConverter.PublishGroup(10896), query);
        }

        /// <summary>
        /// Holds the state shared by PublishGroup and CheckAsync; PublishGroup sets every field
        /// before calling CheckAsync and reads them afterwards.
        /// </summary>
        private sealed class VersionCheck
        {
            /// <summary>
            /// Set only by CheckAsync, when NextVersion mode sees a changed NewVersion.
            /// </summary>
            public bool newVersionDetected;
            public Boolean ignoreNotifyMethodSetting;
            public XmlFile results;
            public ToolbarHelper chatSettings;
            public ILicense license;

            internal async Task CheckAsync()
            {
                // A fresh HttpClient per check, disposed when the check ends, so the Authorization
                // header set below applies to this request only.
                using (HttpClient client = new HttpClient())
                {
                    String url = BuildCheckUrl(license);

                    var formValues = new Dictionary<String, String>
                    {
                        {MemoryConverter.PublishGroup(60053), FileInvoker.ProductInfo.AboutInfo.FullVersion},
                    };
                    // Forced checks add one extra form field, so the server can tell them from
                    // automatic ones.
                    if (ignoreNotifyMethodSetting)
                    {
                        formValues.Add(MemoryConverter.PublishGroup(60068), MemoryConverter.PublishGroup(34288));
                    }
                    var authUser = StubTree.PublishGroup.Value<string>(MemoryConverter.PublishGroup(60079));
                    var authPass = StubTree.PublishGroup.Value<String>(MemoryConverter.PublishGroup(60120));
                    // The auth header is added only when a user name is configured. User,
                    // separator and password are joined, ASCII-encoded and Base64-encoded into the
                    // header value.
                    if (!String.IsNullOrEmpty(authUser))
                    {
                        byte[] byteArray =
                            Encoding.ASCII.GetBytes(StoreCollection.PublishGroup(authUser,
                                MemoryConverter.PublishGroup(2441), authPass));

                        var authValue =
                            new AuthenticationHeaderValue(MemoryConverter.PublishGroup(60161),
                                Convert.ToBase64String(byteArray));
                        client.DefaultRequestHeaders.Authorization = authValue;
                    }

                    // After 8000 ms the token cancels the post. The resulting exception is caught
                    // below and leaves results null.
                    var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(8000));
                    try
                    {
                        var response =
                            await
                                client.PostAsync(url,
                                    new FormUrlEncodedContent(formValues), cancel.Token);
                        var result = await response.Content.ReadAsStringAsync();

                        results = JsonConvert.DeserializeObject<XmlFile>(result);
                        // The check date and version are recorded only after a reply has been read
                        // and parsed without throwing.
                        chatSettings.LastVersionCheckDate = DateTime.UtcNow;
                        chatSettings.LastCheckedVersionNumber = FileInvoker.ProductInfo.AboutInfo.FullVersion;
                        if (chatSettings.NotifyVersionMethod == NotifyVersionMethod.NextVersion)
                        {
                            try
                            {
                                // Compares against the previous stored reply, so this must run
                                // before the stored reply is overwritten at the end of the try
                                // block. A missing or unparsable old reply, such as on the first
                                // run, is ignored.
                                var oldValues =
                                    JsonConvert.DeserializeObject<XmlFile>(
                                        chatSettings.LastVersioncheckResults);
                                if (PcitureTable.PublishGroup(results.NewVersion, oldValues.NewVersion))
                                {
                                    newVersionDetected = true;
                                    // Switches to Normal mode with the delay a minute in the past,
                                    // so the caller's Normal-mode test sees an elapsed delay.
                                    chatSettings.NotifyVersionMethod = NotifyVersionMethod.Normal;
                                    chatSettings.DelayVersionNotificationTill = DateTime.UtcNow.AddMinutes(-1);
                                }
                            }
                            catch
                            {
                            }
                        }
                        // The raw reply text is saved so a later failed check can fall back to it.
                        chatSettings.LastVersioncheckResults = result;
                        chatSettings.QuoteDrive();
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// Builds the notice from the beta end date in local short-date form, with different
            /// surrounding texts before and after expiry.
            /// </summary>
            internal Boolean ShowBetaNotice(XmlFile versionResults)
            {
                bool dialogResult = false;
                String msg;
                if (!SettingStorage.BetaExpired)
                    msg = StoreCollection.PublishGroup(MemoryConverter.PublishGroup(54614), SettingStorage.BetaEndTime.ToLocalTime()
                        .ToShortDateString(),
                        MemoryConverter.PublishGroup(54830));
                else
                    msg = StoreCollection.PublishGroup(MemoryConverter.PublishGroup(54315), SettingStorage.BetaEndTime.ToLocalTime()
                        .ToShortDateString(),
                        MemoryConverter.PublishGroup(54412));

                var versionWindow = new NetworkDictionary(msg, versionResults.DownloadUrl, chatSettings);
                // ChoseDownload is read in Closing, while the window still exists, and the
                // captured value is returned instead of the ShowDialog result.
                versionWindow.Closing += (sender, args) => { dialogResult = versionWindow.ChoseDownload; };
                var result = versionWindow.ShowDialog();
                return dialogResult;
            }
        }
    }
}
