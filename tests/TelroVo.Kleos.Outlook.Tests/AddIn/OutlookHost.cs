using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Tests.AddIn
{
    /// <summary>
    /// Outlook's part for the add-in, on the host stand-in: an STA thread with a WinForms message loop (Outlook's
    /// UI thread), where the add-in is started as VSTO starts it and where Run executes what Outlook and its user do.
    /// </summary>
    internal sealed class OutlookHost : IDisposable
    {
        // Mono's WinForms marshals every WindowsFormsSynchronizationContext of a process to the first thread that
        // made one: the tests share one UI thread, which runs until the test process ends.
        private static readonly Lazy<SynchronizationContext> s_ui = new Lazy<SynchronizationContext>(StartUiThread);

        private readonly SynchronizationContext _ui = s_ui.Value;

        public Application Outlook { get; private set; }
        public ThisAddIn AddIn { get; private set; }
        public RibbonUI Ribbon { get; } = new RibbonUI();
        public KleosOutlookRibbon RibbonExtensibility { get; private set; }

        /// <summary>The add-in's application, booted at start-up (null before).</summary>
        public IAddinApplication Application =>
            (IAddinApplication)typeof(ThisAddIn).GetField("outlookAddinApplication", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AddIn);

        public Folder Inbox => Outlook.Session.Stores[1].GetDefaultFolder(OlDefaultFolders.olFolderInbox);
        public Folder SentItems => Outlook.Session.Stores[1].GetDefaultFolder(OlDefaultFolders.olFolderSentMail);

        /// <summary>Outlook starts with its window open on the Inbox, then loads the add-in.</summary>
        public Task Start() => Run(() =>
        {
            Outlook = new Application("Anna Rossi", "anna@demofirm.it");
            Outlook.OpenExplorer(Inbox);
            AddIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(Outlook), null);
            IEntryPoint entryPoint = AddIn;
            entryPoint.Initialize();
            entryPoint.InitializeDataBindings();
            RibbonExtensibility = (KleosOutlookRibbon)entryPoint.CreateRibbonExtensibilityObject();
            var onLoad = XDocument.Parse(RibbonExtensibility.GetCustomUI("Microsoft.Outlook.Explorer")).Root.Attribute("onLoad").Value;
            typeof(KleosOutlookRibbon).GetMethod(onLoad).Invoke(RibbonExtensibility, new object[] { Ribbon });
            entryPoint.FinishInitialization();
        });

        /// <summary>A mail received in the Inbox.</summary>
        public MailItem Receive(string subject, string from = "marco@demofirm.it")
        {
            var mail = (MailItem)Outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = "Hello";
            mail.SenderName = from;
            mail.SenderEmailAddress = from;
            mail.SentOn = DateTime.Now;
            mail.Recipients.Add("anna@demofirm.it");
            return mail.Move(Inbox);
        }

        /// <summary>A new mail being written to marco.</summary>
        public MailItem NewMail(string subject)
        {
            var mail = (MailItem)Outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = "Regards";
            mail.Recipients.Add("marco@demofirm.it");
            return mail;
        }

        /// <summary>Waits for what the add-in does after an event (its handlers are async, some behind a timer).</summary>
        public static async Task Until(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The condition was not met in " + seconds + " s");
                await Task.Delay(50);
            }
        }

        /// <summary>Runs on Outlook's UI thread; the message loop goes on while the action awaits (60 s at most).</summary>
        public Task Run(Action action) => Run(() => { action(); return Task.CompletedTask; });

        public async Task Run(Func<Task> action)
        {
            var done = new TaskCompletionSource<bool>();
            _ui.Post(async _ =>
            {
                try
                {
                    await action();
                    done.SetResult(true);
                }
                catch (System.Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            if (await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(60))) != done.Task)
                throw new TimeoutException("Outlook's UI thread did not run the action in 60 s");
            await done.Task;
        }

        /// <summary>Outlook closes: the add-in shuts down.</summary>
        public void Dispose()
        {
            if (AddIn != null)
                Run(() => ((IEntryPoint)AddIn).OnShutdown()).Wait(TimeSpan.FromSeconds(10));
        }

        private static SynchronizationContext StartUiThread()
        {
            Display.Ensure();
            SynchronizationContext ui = null;
            System.Exception failed = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    ui = new System.Windows.Forms.WindowsFormsSynchronizationContext();
                    SynchronizationContext.SetSynchronizationContext(ui);
                }
                catch (System.Exception e)
                {
                    failed = e;
                    return;
                }
                finally
                {
                    ready.Set();
                }
                System.Windows.Forms.Application.Run();
            }) { IsBackground = true, Name = "Outlook UI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("Outlook's UI thread did not start");
            if (failed != null)
                throw new InvalidOperationException("Outlook's UI thread did not start", failed);
            return ui;
        }
    }
}
