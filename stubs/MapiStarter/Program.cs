// Stand-in of the MapiStarter32 helper: instead of handing the message to a mail client it writes
// it as an .eml file into the folder named by MAPI_STARTER_OUTBOX (else the temp folder).
//   MapiStarter32.exe -w<window> -r<recipient> -f<attachment> -s<subject> -b<body>
//   MapiStarter32.exe --register   records this program as the default mail client
using System;
using System.IO;
using System.Net.Mail;
using Microsoft.Win32;

namespace StandIn.MapiStarter
{
    static class Program
    {
        private const string cClientName = "MapiStarter";

        static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--register")
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Clients\Mail", "", cClientName);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Clients\Mail\" + cClientName + @"\shell\open\command", "",
                    "\"" + typeof(Program).Assembly.Location + "\"");
                return 0;
            }

            string recipient = "", attachment = "", subject = "", body = "";
            foreach (string arg in args)
            {
                string value = arg.Length > 2 ? arg.Substring(2) : "";
                if (arg.StartsWith("-r")) recipient = value;
                else if (arg.StartsWith("-f")) attachment = value;
                else if (arg.StartsWith("-s")) subject = value;
                else if (arg.StartsWith("-b")) body = value;
            }
            if (!File.Exists(attachment))
            {
                Console.Error.WriteLine("attachment not found: " + attachment);
                return 2;
            }

            string outbox = Environment.GetEnvironmentVariable("MAPI_STARTER_OUTBOX");
            if (string.IsNullOrEmpty(outbox))
            {
                outbox = Path.GetTempPath();
            }
            Directory.CreateDirectory(outbox);
            using (var message = new MailMessage(Environment.UserName + "@localhost", recipient, subject, body))
            using (var client = new SmtpClient())
            {
                message.Attachments.Add(new Attachment(attachment));
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = outbox;
                client.Send(message);
            }
            return 0;
        }
    }
}
