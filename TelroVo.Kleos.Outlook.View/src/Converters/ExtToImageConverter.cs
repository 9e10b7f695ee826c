/*
 * Turns an attachment file name into the name of a XAML icon resource for a WPF binding. Convert
 * lowercases the name, takes its extension with Path.GetExtension, maps that extension to an icon
 * key and returns "file_<key>.xaml". Unmatched or missing extensions, and names that Path rejects,
 * fall back to the unknown key. The conversion only works one way.
 */
using Serilog;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    public class ExtToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value is logged as just "Value = ".
            Log.Verbose("Value = " + (value as string));
            string data = (value as string);
            try
            {
                // Lowercasing first makes the match case-insensitive. Only the text after the last
                // dot counts, so "notes.txt.pdf" gets the pdf icon. A null or non-string value has no
                // extension and gets the unknown icon.
                switch (Path.GetExtension(data?.ToLower()))
                {
                    case ".xml":
                    case ".html":
                        data = "html";
                        break;
                    case ".txt":
                        data = "text";
                        break;
                    case ".pdf":
                        data = "pdf";
                        break;
                    // p7m and es3 are named explicitly but get the same unknown key as the default
                    // branch.
                    case ".p7m":
                    case ".es3":
                        data = "unknown";
                        break;
                    case ".rtf":
                    case ".doc":
                        data = "doc";
                        break;
                    case ".ppt":
                        data = "ppt";
                        break;
                    case ".pptx":
                        data = "pptx";
                        break;
                    // Unlike doc and rtf, docx keeps its own key, so file_docx.xaml is requested;
                    // pptx, xlsx and xls likewise keep their own keys.
                    case ".docx":
                        data = "docx";
                        break;
                    case ".xlsx":
                        data = "xlsx";
                        break;
                    case ".xls":
                        data = "xls";
                        break;
                    case ".eml":
                    case ".msg":
                        data = "email";
                        break;
                    case ".tiff":
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                    case ".bmp":
                    case ".gif":
                        data = "image";
                        break;
                    default:
                        data = "unknown";
                        break;

                }
            }
            catch (ArgumentException)
            {
                // Path.GetExtension can throw ArgumentException for characters it rejects in a
                // path, so such names get the unknown icon instead of failing the binding.
                data = "unknown";
                Log.Verbose("Name attachment contains SPECIAL CHAR");
            }
            // Every branch sets data, so a key is always returned. For example, "Report.PDF"
            // becomes ".pdf", then "pdf", then "file_pdf.xaml".
            return "file_" + data + ".xaml";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work, because converting back throws.
            throw new NotImplementedException();
        }
    }
}
