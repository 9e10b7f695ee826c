/*
 * A one-way binding converter that turns a file-extension string into the name of an icon resource
 * of the form "file_<kind>.xaml". Some extensions are folded into a shared kind, and any other
 * value is used as it is. ConvertBack is not supported.
 */
using Serilog;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// Convert the file extension at the real extension icon
    /// </summary>
    public class ExtensionToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Log.Verbose("Value = " + (value as string));

            // A value that is not a string becomes null here; a null value matches no case, so the
            // result is "file_.xaml".
            string extensionFile = value as string;

            // Matching is exact and case-sensitive. Example: "zip" and "rar" both give
            // "file_compressed.xaml", while "ZIP" matches no case and gives "file_ZIP.xaml".
            switch (extensionFile)
            {
                case "txt":
                    extensionFile = "text";
                    break;
                case "pctefilingfinal":
                    extensionFile = "email";
                    break;
                case "pdfcopy":
                    extensionFile = "pdf";
                    break;
                case "new":
                    extensionFile = "doc";
                    break;
                case "einvoicedocument":
                case "jura_document":
                case "xml":
                    extensionFile = "html";
                    break;
                case "zip":
                case "rar":
                    extensionFile = "compressed";
                    break;
                case "generic":
                case "p7m":
                case "es3":
                case "court_message":
                    extensionFile = "unknown";
                    break;
                default:
                    break;

            }

            return "file_" + extensionFile + ".xaml";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
