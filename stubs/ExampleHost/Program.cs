// The example host: does Outlook's part to start the add-in here, on the host stand-in (stubs/OfficeHost), and no
// more. On one STA thread with a WinForms message loop (Outlook's UI thread) it starts the stand-in Outlook with
// a few mails in the Inbox and its window open, loads ThisAddIn as the VSTO runtime does (Initialize,
// InitializeDataBindings, ribbon and its onLoad, FinishInitialization, which raises Startup), then does what
// Outlook's user does: selects a mail, then two, writes a mail in its window and sends it; and shuts the add-in
// down. It prints one line per step ("host: ...") and, as they come, the lines the add-in writes to its log file
// (LocalLogPath under the ApplicationData folder; Mono: $XDG_CONFIG_HOME or ~/.config).
// Usage: ExampleHost.exe (needs an X display: run it under xvfb-run; the add-in's back end is the stand-in server
// that App.config names).
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using TelroVo.Core.KleosOutlookAddIn;

namespace ExampleHost
{
    public static class Program
    {
        private static readonly object s_console = new object();

        // The add-in's log file, as the add-in names it (KFO.log in ApplicationData without the setting).
        private static readonly LogTail s_log = new LogTail(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            ConfigurationManager.AppSettings["LocalLogPath"] ?? "KFO.log"));

        [STAThread]
        public static int Main()
        {
            Print("host: the add-in logs to " + s_log.Path);

            // Outlook's UI thread: this one, with the process's only WinForms synchronization context.
            var ui = new System.Windows.Forms.WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            var exitCode = 1;
            ui.Post(async _ =>
            {
                try
                {
                    await RunOutlook();
                    exitCode = 0;
                }
                catch (System.Exception e)
                {
                    Print("host: failed: " + e);
                }
                finally
                {
                    System.Windows.Forms.Application.ExitThread();
                }
            }, null);

            using (var tail = new Timer(s => s_log.PrintNewLines(), null, 0, 200))
            {
                System.Windows.Forms.Application.Run();
            }

            Print("host: done");
            return exitCode;
        }

        /// <summary>What Outlook and its user do, in order; the message loop runs on while it awaits.</summary>
        private static async Task RunOutlook()
        {
            var outlook = new Application("Anna Rossi", "anna@demofirm.it");
            var store = outlook.Session.Stores[1];
            var inbox = store.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var sentItems = store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            var received = new[]
            {
                Receive(outlook, inbox, "Offer for case 1001", "marco@demofirm.it"),
                Receive(outlook, inbox, "Hearing moved to Monday", "giulia@demofirm.it"),
                Receive(outlook, inbox, "Invoice March", "john@otherfirm.uk"),
            };
            Print($"host: started Outlook for {outlook.Session.CurrentUser.Name} <{outlook.Session.CurrentUser.Address}>, {inbox.Items.Count} mails in the Inbox");

            var explorer = outlook.OpenExplorer(inbox);
            Print("host: opened explorer on " + explorer.CurrentFolder.Name);

            var addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(outlook), null);
            IEntryPoint entryPoint = addIn;
            entryPoint.Initialize();
            entryPoint.InitializeDataBindings();
            Print("host: loaded ThisAddIn (Initialize, InitializeDataBindings)");

            // Office asks for the ribbon of the Outlook window and calls the onLoad callback its XML names.
            var ribbon = entryPoint.CreateRibbonExtensibilityObject();
            var ribbonXml = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            var onLoad = ribbonXml.Root.Attribute("onLoad")?.Value;
            var ribbonUI = new RibbonUI();
            if (onLoad != null)
            {
                ribbon.GetType().GetMethod(onLoad).Invoke(ribbon, new object[] { ribbonUI });
            }
            Print($"host: loaded the ribbon of Microsoft.Outlook.Explorer, called onLoad {onLoad}");

            entryPoint.FinishInitialization();
            Print("host: FinishInitialization: the add-in's Startup ran");
            await Task.Delay(2000);

            // Office draws the ribbon of the window: it asks each toggle button whether it is pressed.
            foreach (var toggle in ribbonXml.Descendants().Where(e => e.Name.LocalName == "toggleButton" && e.Attribute("getPressed") != null))
            {
                var pressed = ribbon.GetType().GetMethod(toggle.Attribute("getPressed").Value)
                    .Invoke(ribbon, new object[] { new RibbonControl(toggle.Attribute("id").Value, explorer) });
                Print($"host: drew the ribbon: toggle {toggle.Attribute("id").Value} pressed: {pressed}");
            }

            explorer.Select(received[0]);
            Print($"host: selected \"{received[0].Subject}\"");
            await Task.Delay(2000); // the add-in handles a selection one second after the last change

            explorer.Select(received[0], received[1]);
            Print($"host: selected \"{received[0].Subject}\" and \"{received[1].Subject}\"");
            await Task.Delay(2000);

            var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = "Re: Offer for case 1001";
            mail.Body = "Accepted, regards";
            mail.Recipients.Add("marco@demofirm.it");
            mail.Display();
            Print($"host: opened a mail window on \"{mail.Subject}\" to marco@demofirm.it");
            await Task.Delay(1000);

            mail.Send();
            Print(sentItems.Items.OfType<MailItem>().Contains(mail)
                ? $"host: sent \"{mail.Subject}\": ItemSend not cancelled, the mail is in Sent Items"
                : $"host: sent \"{mail.Subject}\": the add-in cancelled the send (ItemSend)");
            await Task.Delay(1000);

            entryPoint.OnShutdown();
            Print("host: OnShutdown: the add-in's Shutdown ran");

            Print($"host: the add-in asked the ribbon to refresh {ribbonUI.InvalidateCount} time(s)");
            Print($"host: Outlook caught {outlook.EventHandlerErrors.Count} exception(s) from the add-in's event handlers");
            foreach (var error in outlook.EventHandlerErrors)
            {
                Print("host:   " + error.GetType().Name + ": " + error.Message + At(error));
            }
        }

        /// <summary>A mail received in the Inbox.</summary>
        private static MailItem Receive(Application outlook, Folder inbox, string subject, string from)
        {
            var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = "Hello Anna,\r\n" + subject + ".";
            mail.SenderName = from;
            mail.SenderEmailAddress = from;
            mail.SentOn = DateTime.Now;
            mail.Recipients.Add("anna@demofirm.it");
            return mail.Move(inbox);
        }

        /// <summary>The innermost add-in frame an exception came from, if any.</summary>
        private static string At(System.Exception e)
        {
            var frame = (e.StackTrace ?? string.Empty).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("TelroVo."));
            return frame == null ? string.Empty : " (" + frame + ")";
        }

        /// <summary>A host line, after what the add-in has logged so far.</summary>
        private static void Print(string line)
        {
            s_log.PrintNewLines();
            Write(line);
        }

        private static void Write(string line)
        {
            lock (s_console)
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>Prints what is added to the add-in's log file from now on.</summary>
        private sealed class LogTail
        {
            private readonly object _lock = new object();
            private long _position;
            private string _partial = string.Empty;

            public LogTail(string path)
            {
                Path = path;
                _position = File.Exists(path) ? new FileInfo(path).Length : 0;
            }

            public string Path { get; }

            public void PrintNewLines()
            {
                lock (_lock)
                {
                    if (!File.Exists(Path))
                    {
                        return;
                    }

                    using (var file = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        if (file.Length <= _position)
                        {
                            return;
                        }

                        file.Position = _position;
                        var bytes = new byte[file.Length - _position];
                        var read = file.Read(bytes, 0, bytes.Length);
                        _position += read;
                        var lines = (_partial + Encoding.UTF8.GetString(bytes, 0, read)).Split('\n');
                        _partial = lines[lines.Length - 1];
                        foreach (var line in lines.Take(lines.Length - 1))
                        {
                            Write("add-in log: " + line.TrimEnd('\r'));
                        }
                    }
                }
            }
        }
    }
}
