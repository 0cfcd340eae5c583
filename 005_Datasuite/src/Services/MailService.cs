using System;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;
using NLog;

namespace Datasuite.Services
{
    /// <summary>
    /// Puts together the mails to the support with their attachments. No mail server is named in
    /// the program, so the mails are written as .eml files into the outbox folder, from where any
    /// mail program can send them.
    /// </summary>
    public static class MailService
    {
        private const string SupportAddress = "support@example.com";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static string OutboxPath { get; set; } = Path.Combine(Globals.DataPath, "Outbox");

        /// <summary>Mails a device memory file, with the log files if asked.</summary>
        public static Task<bool> SendMemoryAsync(string identification, string file, bool includeLogFiles)
        {
            return SendAsync("Device memory " + identification, "Memory of the device " + identification, includeLogFiles, file);
        }

        /// <summary>Mails the log files with the sender's name, address and comment.</summary>
        public static Task<bool> SendLogFilesAsync(string name, string mail, string comment)
        {
            return SendAsync("Log files from " + name, $"From: {name} <{mail}>{Environment.NewLine}{Environment.NewLine}{comment}", true);
        }

        private static Task<bool> SendAsync(string subject, string body, bool includeLogFiles, params string[] files)
        {
            return Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(OutboxPath);
                    using (var message = new MailMessage("datasuite@localhost", SupportAddress, subject, body))
                    using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = OutboxPath })
                    {
                        foreach (var file in files)
                        {
                            message.Attachments.Add(new Attachment(file));
                        }
                        if (includeLogFiles && Directory.Exists(Globals.LogFilePath))
                        {
                            foreach (var logFile in Directory.GetFiles(Globals.LogFilePath))
                            {
                                // The running log is still open for writing, so a copy is attached.
                                var stream = new MemoryStream(File.ReadAllBytes(logFile));
                                message.Attachments.Add(new Attachment(stream, Path.GetFileName(logFile)));
                            }
                        }
                        client.Send(message);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Mail could not be written: " + subject);
                    return false;
                }
            });
        }
    }
}
