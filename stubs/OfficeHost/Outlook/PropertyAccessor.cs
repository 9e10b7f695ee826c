// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: PropertyAccessor, the MAPI property bag of a mail, attachment, address entry or store, in memory.
// As in Outlook, reading a property that was never set throws a COMException ("unknown or cannot be found"),
// except for the few properties Outlook always has on an object (each owner passes those as defaults: a store's
// sent-items EntryID, an address entry's SMTP address, an attachment's content id, empty unless set).
// The string forms 001E and 001F of a proptag name the same property.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Func<string, object> _defaults;

        /// <param name="defaults">Value of a property that was never set (given the normalised name), or null.</param>
        internal PropertyAccessor(Func<string, object> defaults = null) => _defaults = defaults;

        /// <summary>Typed dynamic, as with embedded interop types: the add-in assigns it to string without a cast.</summary>
        public dynamic GetProperty(string SchemaName)
        {
            var key = Normalize(SchemaName);
            if (_values.TryGetValue(key, out var value))
            {
                return value;
            }

            var fallback = _defaults?.Invoke(key);
            if (fallback != null)
            {
                return fallback;
            }

            throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.", unchecked((int)0x8004010F));
        }

        public void SetProperty(string SchemaName, object Value) => _values[Normalize(SchemaName)] = Value;

        /// <summary>A byte array as the upper-case hex string Outlook uses for EntryIDs.</summary>
        public string BinaryToString(object Value)
        {
            if (!(Value is byte[] bytes))
            {
                throw new COMException("The value is not binary.");
            }

            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>Properties set on this object (normalised names).</summary>
        internal IEnumerable<KeyValuePair<string, object>> Values => _values;

        internal static bool Is(string schemaName, string other) =>
            string.Equals(Normalize(schemaName), Normalize(other), StringComparison.OrdinalIgnoreCase);

        internal static byte[] HexToBinary(string hex) =>
            Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        private static string Normalize(string schemaName)
        {
            if (schemaName == null)
            {
                throw new ArgumentNullException(nameof(schemaName));
            }

            const string proptag = "http://schemas.microsoft.com/mapi/proptag/0x";
            if (schemaName.StartsWith(proptag, StringComparison.OrdinalIgnoreCase) && schemaName.EndsWith("001E", StringComparison.OrdinalIgnoreCase))
            {
                return schemaName.Substring(0, schemaName.Length - 4) + "001F";
            }

            return schemaName;
        }
    }
}
