namespace TelroVo.Core.DocumentHelper.Mail
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>	Class for managing unique identifier. </summary>
    /// 
    /// <seealso cref="T:System.Object"/>
    public static class UniqueIDManager
    {
        /// <summary>	Calculate email unique identifier. </summary>
        /// 
        /// <param name="val">	The value. </param>
        /// 
        /// <returns>	A string. </returns>
        private static string CalculateEmailUniqueID(string val)
        {
            // Case and whitespace are removed before hashing, so two messages that differ only in
            // letter case, spacing or line breaks get the same identifier.
            val = val.ToLower();
            val = Regex.Replace(val, @"[ \n\r\t]", string.Empty);
            val = Regex.Replace(val, @"\s+", string.Empty);
            // The result is always 32 uppercase hex characters, for example "0A1B..." with 16 MD5
            // bytes each written as two digits.
            MD5 md5 = MD5.Create();
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(val))).Replace("-", string.Empty);
        }

        /// <summary>	Gets the email unique identifier. </summary>
        /// 
        /// <param name="sender">		 	The sender. </param>
        /// <param name="recipientsTO">  	The recipients to. </param>
        /// <param name="recipientsCC">  	The recipients cc. </param>
        /// <param name="recipientsBCC"> 	The recipients BCC. </param>
        /// <param name="subjectMail">   	The subject mail. </param>
        /// <param name="bodyMail">			The body mail. </param>
        /// 
        /// <returns>	The unique identifier. </returns>
        public static string GetUniqueID(string sender, IList<string> recipientsTO, IList<string> recipientsCC, IList<string> recipientsBCC, string subjectMail, string bodyMail)
        {
            string val = string.Empty;

            // Parts are joined with no separator, so "ab"+"c" and "a"+"bc" hash the same.
            // string.Join throws on a null list, while null strings simply add nothing.
            val += sender + string.Join("", recipientsTO) + string.Join("", recipientsCC) + string.Join("", recipientsBCC);
            val += subjectMail;
            val += bodyMail;

            return CalculateEmailUniqueID(val);
        }
    }
}
