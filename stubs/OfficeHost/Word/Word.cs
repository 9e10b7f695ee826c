// Plain stand-in of Word interop (Microsoft.Office.Interop.Word) for running the add-in without Word: the members
// the add-in calls to print a document to PDF. Word is not started: Documents.Open only checks that the file exists,
// PrintOut prints nothing (it writes a trace line), Close and Quit do nothing.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
        }

        public string ActivePrinter { get; set; } = "Default Printer";

        public bool Visible { get; set; }

        public Documents Documents { get; }

        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
        }
    }

    public class Documents
    {
        private readonly Application _application;

        internal Documents(Application application) => _application = application;

        /// <summary>Opens the document at FileName (a path); it must exist.</summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            var path = FileName as string ?? throw new ArgumentException("FileName must be a path.", nameof(FileName));
            if (!File.Exists(path))
            {
                throw new System.Runtime.InteropServices.COMException($"Sorry, we couldn't find your file '{path}'.");
            }

            return new Document(_application, path);
        }
    }

    public class Document
    {
        private readonly Application _application;

        internal Document(Application application, string fullName)
        {
            _application = application;
            FullName = fullName;
        }

        internal string FullName { get; }

        /// <summary>Prints nothing: writes a trace line naming the document, the active printer and OutputFileName.</summary>
        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object From,
            ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile,
            ref object Collate, ref object ActivePrinterMacGX, ref object ManualDuplexPrint, ref object PrintZoomColumn,
            ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
        {
            Trace.WriteLine($"Word stand-in: not printing '{FullName}' on '{_application.ActivePrinter}' (output file '{OutputFileName as string}').");
        }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
        }
    }
}
