/*
 * Maps an attachment file name to the name of a XAML icon resource for a WPF binding, parsing the
 * extension by hand instead of using Path. Convert passes the value, or null if it is not a
 * string, to GetIconFromAttachment. That method lowercases the name, cuts off the text after the
 * last dot, matches it against known extensions and returns "file_<key>.xaml", with unknown as the
 * fallback.
 */
using Serilog;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    public class FileExtToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetIconFromAttachment(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private string GetIconFromAttachment(string filename)
        {
            // Null becomes empty, so later steps never see null. An empty name has no dot and ends
            // at the unknown key.
            filename = filename?.ToLower() ?? string.Empty;

            //check the file extension
            var lastDotIndex = filename.LastIndexOf('.');
            // Takes the text from the last dot to the end, dot included, so "scan.Archive.ZIP"
            // gives ".zip". A name with no dot gives an empty extension.
            var extension = (lastDotIndex != -1) ? filename.Substring(lastDotIndex, filename.Length - lastDotIndex) : "";

            // Only the leading dot is left to strip, so ".zip" becomes "zip". A name ending in a
            // dot yields an empty key and reaches the default branch.
            string data = extension.Replace(".", string.Empty);
            switch (data)
            {

                case "xlsx":
                    data = "xlsx";
                    break;
                case "xls":
                    data = "xls";
                    break;
                case "txt":
                    data = "text";
                    break;
                case "msg":
                case "eml":
                    data = "email";
                    break;
                case "pctefilingfinal":
                    data = "email";
                    break;
                case "pdf":
                case "pdfcopy":
                    data = "pdf";
                    break;
                // Here docx shares the doc key.
                case "new":
                case "doc":
                case "docx":
                    data = "doc";
                    break;
                case "html":
                case "einvoicedocument":
                case "jura_document":
                case "xml":
                    data = "html";
                    break;
                case "zip":
                case "rar":
                case "7z":
                    data = "compressed";
                    break;
                case "generic":
                case "p7m":
                case "es3":
                case "court_message":
                    data = "unknown";
                    break;
                // Other image extensions, such as gif or bmp, are not listed and fall to unknown.
                case "png":
                case "jpeg":
                case "jpg":
                    data = "image";
                    break;
                default:
                    data = "unknown";
                    break;

            }
            // For example, "scan.Archive.ZIP" ends as "file_compressed.xaml".
            return "file_" + data + ".xaml";

        }
    }
}
