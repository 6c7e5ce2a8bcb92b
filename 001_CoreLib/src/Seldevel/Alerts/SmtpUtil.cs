/*
 * Sends one email through MailKit using the configured SMTP settings. SendEmail checks the return
 * address, server name and every recipient before any network step. It then builds a text body
 * with optional HTML and attachments, and connects, optionally authenticates, sends and
 * disconnects. Configuration problems surface as ServerContext exceptions, and running past the 15
 * second limit surfaces as a plain Exception with the message Timeout.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MimeKit;
using CoreLib;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
    public static class SmtpUtil
    {
        /// <summary>
        /// Accepts the server certificate only when the TLS stack reported no policy errors.
        /// </summary>
        static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; }

        public static async Task SendEmail(EmailSettings emailSettings, string to, string subject, string body, string htmlBody,
                IEnumerable<SmtpAttachment> attachments = null )
        {
            if (String.IsNullOrEmpty(emailSettings.ReturnAddress)) {
                throw new ServerContext("Return email adress is empty or not set!");
            }

            var mess = new MimeMessage();
            // The return address is parsed from its UTF-8 bytes and is then used as both From and
            // Reply-To.
            if( !InternetAddress.TryParse(Encoding.UTF8.GetBytes(emailSettings.ReturnAddress), out var returnAddress)) {
                throw new ServerContext($"Can not parse the reutn address '{emailSettings.ReturnAddress}'!");
            }

            if (String.IsNullOrEmpty(emailSettings.SmtpServer)) {
                throw new ServerContext("Invalid SMTP server name! Please configure SMTP settings before sending email." );
            }

            mess.From.Add(returnAddress);
            mess.ReplyTo.Add(returnAddress);

            // Recipients may be separated by semicolons or commas, and empty pieces are dropped,
            // so "a;;b," yields two. A single unparsable recipient aborts the whole send.
            var toAddrs = to.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (var toIndex = 0; toIndex < toAddrs.Length; toIndex++)
            {
                var toAddr = toAddrs[toIndex];
                if (InternetAddress.TryParse(toAddr, out var toAddress)) {
                    mess.To.Add(toAddress);
                } else {
                    throw new ServerContext($"Can not parse destination address '{toAddr}'!");
                }
            }

            mess.Subject = subject;

            var builder = new BodyBuilder { TextBody = body };
            if (htmlBody != null) builder.HtmlBody = htmlBody;

            if (attachments != null) {
                foreach (var attachment in attachments) {
                    // Each attachment gets a fresh GUID without hyphens, 32 hex digits, as its
                    // Content-ID.
                    builder.Attachments.Add(attachment.FileName, attachment.DataStream).ContentId
                        = Guid.NewGuid().ToString().Replace("-", "");
                }
            }

            mess.Body = builder.ToMessageBody();

            
            try
            {
                using (var smtpSender = new SmtpClient()) {
                    
                    // One 15 second token is shared by connect, authentication, send and
                    // disconnect, so it limits the whole exchange, not each step.
                    var linkerOptions = new CancellationTokenSource(TimeSpan.FromSeconds(15));

                    smtpSender.ServerCertificateValidationCallback = ValidateServerCertificate;

                    // UseStartTls picks Auto, which lets MailKit choose TLS from the port and
                    // server capabilities; otherwise the connection stays unencrypted.
                    await smtpSender.ConnectAsync(emailSettings.SmtpServer, emailSettings.ServerPort,
                        emailSettings.UseStartTls ? MailKit.Security.SecureSocketOptions.Auto : MailKit.Security.SecureSocketOptions.None, linkerOptions.Token);
                    smtpSender.AuthenticationMechanisms.Remove("XOAUTH");

                    if(emailSettings.UseSmtpAuth ) {
                        // Only the case where both credentials are empty is rejected; if just one
                        // is empty, the pair is still passed to AuthenticateAsync.
                        if (String.IsNullOrEmpty(emailSettings.SmtpServerUsername) && String.IsNullOrEmpty(emailSettings.SmtpServerPassword)) {
                            throw new ServerContext( "No username and password has been set!" );
                        } else {
                            await smtpSender.AuthenticateAsync(emailSettings.SmtpServerUsername, emailSettings.SmtpServerPassword, linkerOptions.Token);
                        }
                    }

                    await smtpSender.SendAsync(mess, linkerOptions.Token);

                    await smtpSender.DisconnectAsync(true, linkerOptions.Token);
                }
            }
            catch (OperationCanceledException)
            {
                throw new Exception("Timeout");
            }
        }
    }
}
