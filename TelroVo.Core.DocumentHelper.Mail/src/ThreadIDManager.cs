namespace TelroVo.Core.DocumentHelper.Mail
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>	Class for managing thread identifier. </summary>
    /// 
    /// <seealso cref="T:System.Object"/>
    public static class ThreadIDManager
    {
        /// <summary>	Creates a thread identifier. </summary>
        /// 
        /// <returns>	The new thread identifier. </returns>
        public static string CreateThreadID()
        {
            // Create a unique 22-character identifier
            string shortGuidEncoded = ShortGuidEncode(Guid.NewGuid());

            // Perform modulo-10 checksum
            int checksum = CalculateThreadIDChecksum(shortGuidEncoded);

            // format: [#{Id}{checksum}#] - e.g. "[#DzPc97xARUOB40c7ZNjTAQ1#]"
            return string.Format("[#{0}{1}#]", shortGuidEncoded, checksum.ToString());
        }

        /// <summary>	Searches for the last thread identifier. </summary>
        /// 
        /// <param name="message">	   	The message. </param>
        /// <param name="threadIdMaxLength">	Length of the thread identifier maximum. </param>
        /// 
        /// <returns>	The found thread identifier. </returns>
        public static string FindThreadID(string message, int? threadIdMaxLength = null)
        {
            string threadIDString = null;

            IList<string> threadIDs = FindThreadIDs(message, threadIdMaxLength);

            // The last valid tag in the body is chosen, because the newest tag is appended at the
            // end.
            if (threadIDs != null && threadIDs.Count > 0)
                threadIDString = threadIDs.Last();

            return threadIDString;
        }

        /// <summary>	Gets the thread identifier. </summary>
        /// 
        /// <param name="body">				The body. </param>
        /// <param name="threadIdMaxLength">	Maximum length of the thread identifier. </param>
        /// 
        /// <returns>	The thread identifier. </returns>
        public static string GetThreadID(string body, int? threadIdMaxLength = null)
        {
            string threadID = null;

            if (!string.IsNullOrEmpty(body))
                threadID = FindThreadID(body, threadIdMaxLength);

            return threadID;
        }

        /// <summary>	Sets the thread identifier in the body. </summary>
        /// 
        /// <param name="threadID">			[in,out] Identifier for the thread. </param>
        /// <param name="body">				The body. </param>
        /// <param name="threadIdMaxLength">	Length of the thread identifier maximum. </param>
        /// 
        /// <returns>	A string. </returns>
        public static string SetThreadID(ref string threadID, string body, int? threadIdMaxLength = null)
        {
            // find thread id from the mail body
            string threadIDFromMail = GetThreadID(body, threadIdMaxLength);

            // If no identifier is passed in, the one found in the body is used, or a new one is
            // created and appended. threadID is set to it either way.
            if (string.IsNullOrEmpty(threadID))
            {
                if (string.IsNullOrEmpty(threadIDFromMail))
                {
                    threadIDFromMail = CreateThreadID();

                    body = MessageAddThreadID(threadIDFromMail, body);
                }

                threadID = threadIDFromMail;
            }
            else
            {
                // If the body holds a different tag, its last occurrence is replaced with the
                // identifier passed in. If the body has no tag, that identifier is appended.
                if (threadID != threadIDFromMail)
                {
                    if (string.IsNullOrEmpty(threadIDFromMail))
                    {
                        body = MessageAddThreadID(threadID, body);
                    }
                    else
                    {
                        body = MessageReplaceThreadID(threadIDFromMail, threadID, body);
                    }
                }
            }

            return body;
        }

        /// <summary>	Message add thread identifier. </summary>
        /// 
        /// <param name="threadID">	Identifier for the thread. </param>
        /// <param name="body">   	The body. </param>
        /// 
        /// <returns>	A string. </returns>
        private static string MessageAddThreadID(string threadID, string body)
        {
            string message = body;

            // A null body is returned unchanged, with no tag added.
            if (message != null)
            {
                StringBuilder stringBuilder = new StringBuilder(message);

                stringBuilder.AppendLine("<p>&nbsp;</p>");

                // The tag is written in small grey text so it stays in the body of a reply but
                // hardly shows.
                stringBuilder.AppendLine(string.Format("<p><span style=\"color: #a4a4a4; font-size: 5pt; font-family: &quot;Arial&quot;,&quot;sans-serif&quot;\">{0}</span></p>", threadID));

                message = stringBuilder.ToString();
            }

            return message;
        }

        /// <summary>	Message replace thread identifier. </summary>
        /// 
        /// <param name="sourceThreadID"> 	Identifier for the source thread. </param>
        /// <param name="destinationThreadID">	Identifier for the destination thread. </param>
        /// <param name="body">			  	The body. </param>
        /// 
        /// <returns>	A string. </returns>
        private static string MessageReplaceThreadID(string sourceThreadID, string destinationThreadID, string body)
        {
            string message = body;

            if (!string.IsNullOrEmpty(message))
            {
                // get last index to be replace the found thread id
                int lastIndex = message.LastIndexOf(sourceThreadID);

                string newMessage = message.Remove(lastIndex, sourceThreadID.Length);

                newMessage = newMessage.Insert(lastIndex, destinationThreadID);

                message = newMessage;
            }

            return message;
        }

        /// <summary>	Searches for all thread identifiers. </summary>
        /// 
        /// <param name="message">			 	The message. </param>
        /// <param name="threadIdMaxLength">	Length of the thread identifier maximum. </param>
        /// 
        /// <returns>	The found thread identifiers. </returns>
        public static IList<string> FindThreadIDs(string message, int? threadIdMaxLength = null)
        {
            IList<string> result = null;

            if (!string.IsNullOrEmpty(message))
            {
                string pattern;

                if (threadIdMaxLength.HasValue)
                {
                    // The 4 characters of "[#" and "#]" must fit within the limit, so a limit of 4
                    // or less leaves no room and returns null.
                    if (threadIdMaxLength.Value <= 4)
                        return result;

                    // For example, a limit of 28 allows 1 to 24 characters between the delimiters.
                    // A generated identifier has 23: 22 encoded characters plus one check digit.
                    pattern = string.Format(@"\[\#[^\[\]]{{1,{0}}}\#\]", threadIdMaxLength.Value - 4);
                }
                else
                {
                    pattern = @"\[\#[^\[\]]+\#\]";
                }

                Regex threadIdRegex = new Regex(pattern);

                MatchCollection threadIdMatches = threadIdRegex.Matches(message);

                if (threadIdMatches.Count > 0)
                {
                    result = new List<string>();

                    foreach (Match match in threadIdMatches)
                    {
                        string val = match.Value;

                        if (val != null && val.Length > 4)
                        {
                            // Strips "[#" and "#]". The last remaining character is the check
                            // digit, and everything before it is what was checksummed.
                            string realValue = val.Substring(2, val.Length - 4);

                            int checksum = CalculateThreadIDChecksum(realValue.Substring(0, realValue.Length - 1));

                            // GetNumericValue gives -1 for a non-digit, which never equals a 0-9
                            // checksum, so such candidates are dropped.
                            int lastDigit = (int)Char.GetNumericValue(realValue[realValue.Length - 1]);

                            // Only candidates whose check digit matches are kept. Any other
                            // bracketed text in the body is ignored.
                            if (checksum.Equals(lastDigit))
                                result.Add(match.Value);
                        }
                    }
                }
            }

            // Returns null, not an empty list, when the message is empty or nothing valid is
            // found.
            return result;
        }

        /// <summary>	Calculate thread identifier checksum. </summary>
        /// 
        /// <param name="value">	The value. </param>
        /// 
        /// <returns>	An int. </returns>
        private static int CalculateThreadIDChecksum(string value)
        {
            StringBuilder sb = new StringBuilder();

            // Each character becomes its decimal code, so "A-" becomes "6545". This lets
            // ChecksumCompute, which reads only digits, cover letters and symbols too.
            foreach (char c in value)
                sb.Append((int)c);

            return ChecksumCompute(sb.ToString());
        }

        /// <summary>	base64 encode a Guid. </summary>
        /// 
        /// <param name="value">	The value. </param>
        /// 
        /// <returns>	A string. </returns>
        public static string ShortGuidEncode(string value)
        {
            Guid guid = new Guid(value);
            return ShortGuidEncode(guid);
        }

        /// <summary>	base64 encode a Guid. </summary>
        /// 
        /// <param name="guid">	Unique identifier. </param>
        /// 
        /// <returns>	A string. </returns>
        public static string ShortGuidEncode(Guid guid)
        {
            // Encode guid as base64 string.
            string encoded = Convert.ToBase64String(guid.ToByteArray());

            // Replace URL unfriendly characters.
            encoded = encoded.Replace("/", "_").Replace("+", "-");

            // Discard superfluous two '==' characters - they're just padding that we don't need.
            return encoded.Substring(0, 22);
        }

        /// <summary>	base64 decode to a Guid. </summary>
        /// 
        /// <param name="value">	The value. </param>
        /// 
        /// <returns>	A Guid. </returns>
        public static Guid ShortGuidDecode(string value)
        {
            // Correct the URL friendly characters back to base64 notation.
            value = value.Replace("_", "/").Replace("-", "+");

            // Convert Base64 back to byte[], and then onwards to Guid.
            byte[] buffer = Convert.FromBase64String(value + "==");
            return new Guid(buffer);
        }

        /// <summary>	Checksum compute. </summary>
        /// 
        /// <param name="value">	The value. </param>
        /// 
        /// <returns>	An int. </returns>
        public static int ChecksumCompute(string value)
        {
            // Luhn-style sum: digits taken from the right, every second one doubled, and the
            // digits of each product added. For "18", 8 stays 8 and 1 doubles to 2, giving 10 % 10
            // = 0. Non-digit characters are ignored.
            return value.Where(c => Char.IsDigit(c)).Reverse().SelectMany((c, i) => ((int)c - (int)'0' << (i & 1)).ToString()).Sum(c => (int)c - (int)'0') % 10;
        }

        /// <summary>	Checksum is valid. </summary>
        /// 
        /// <param name="value">	The value. </param>
        /// 
        /// <returns>	True if it succeeds, false if it fails. </returns>
        public static bool ChecksumIsValid(string value)
        {
            // A value is valid when the check digit already at its end brings the Luhn sum to 0.
            return ChecksumCompute(value) == 0;
        }
    }
}
