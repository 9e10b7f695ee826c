/*
 * Flattens any object into a flat dictionary that maps each leaf's JSON path to its string value.
 * Non-JToken input is first converted with JObject.FromObject. Containers recurse into their
 * children and merge the results, and leaves produce a single entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public static class ProviderHelper
    {
        public static IDictionary<string, string> ToKeyValue(this object metaToken)
        {
            // A null input returns null, and parent calls skip null results when merging.
            if (metaToken == null)
            {
                return null;
            }
            JToken token = metaToken as JToken;
            if (token == null)
            {
                // Converts the plain object to a JObject once, then flattens that token.
                return ToKeyValue(JObject.FromObject(metaToken));
            }
            // Objects, arrays and properties have child tokens. For {A:{B:1},C:["x"]} the result
            // is {"A.B":"1","C[0]":"x"}.
            if (token.HasValues)
            {
                var contentData = new Dictionary<string, string>();
                foreach (var child in token.Children().ToList())
                {
                    var childContent = child.ToKeyValue();
                    if (childContent != null)
                    {
                        // Each merge rebuilds the dictionary, and ToDictionary throws if a key
                        // repeats.
                        contentData = contentData.Concat(childContent)
                            .ToDictionary(k => k.Key, v => v.Value);
                    }
                }

                return contentData;
            }

            var jValue = token as JValue;
            // JSON null leaves return null, so their paths are left out of the result.
            if (jValue?.Value == null)
            {
                return null;
            }

            // Dates use the round-trip "o" format. Other values use the invariant culture, so 1.5
            // stays "1.5".
            var value = jValue?.Type == JTokenType.Date ?
                jValue?.ToString("o", CultureInfo.InvariantCulture) : jValue?.ToString(CultureInfo.InvariantCulture);

            return new Dictionary<string, string> { { token.Path, value } };
        }
    }
}
