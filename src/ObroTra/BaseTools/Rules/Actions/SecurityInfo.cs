/*
 * Holds the PDF security options of one conversion setting and keeps every password only in
 * encrypted form. Three serialized fields carry ciphertext under the JSON names ending in
 * "Encrypted". The public password properties decrypt on get and encrypt on set through Crypto
 * with Crypto.DefaultText. Private setter-only properties accept plain passwords under the plain
 * JSON names and pass them through those public setters. They also raise the flag that
 * HasPasswordSet reports. CliRunner.prepareSecurity fills or overrides an instance from
 * command-line options, and applyOptions attaches that same instance to every conversion detail.
 */
using Aspose.Pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObroTra.BaseTools.Rules.Actions
{

    [Serializable]
    public class SecurityInfo
    {

        /// <summary>
        /// Ciphertext only; a null or whitespace value means no password, and DecryptPassword then
        /// reads as null.
        /// </summary>
        [JsonProperty("DecryptPasswordEncrypted")]
        string m_decryptPwd;

        [JsonProperty("EncryptUserPasswordEncrypted")]
        string m_encryptUserPwd;

        [JsonProperty("EncryptOwnerPasswordEncrypted")]
        string m_encryptOwnerPwd;

        public SecurityInfo()
        {
        }

        // return all string value from Crypto Enum
        public static List<string> GetPdfCryptoAlgorithms()
        {
            // CliRunner prints these names and matches a requested algorithm against them ignoring
            // case, keeping the spelling returned here.
            return DocConversionAction.GetTypesForEnum(typeof(CryptoAlgorithm));
        }

        public bool PdfRemoveCertificate { get; set; }

        public bool EncryptionEnabled { get; set; }

        // the decrypted user password (should not be converted to JSON)
        [JsonIgnore]
        public string EncryptUserPassword
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.m_encryptUserPwd))
                    return Crypto.Decrypt(this.m_encryptUserPwd, Crypto.DefaultText);

                return null;
            }
            set
            {
                // A null or whitespace value clears the field, so reading back gives null rather
                // than an empty string; anything else is stored encrypted.
                if (string.IsNullOrWhiteSpace(value))
                    this.m_encryptUserPwd = null;
                else if (!string.IsNullOrWhiteSpace(value))
                    this.m_encryptUserPwd = Crypto.Encrypt(value, Crypto.DefaultText);
            }
        }

        // the decrypted owner password (should not be converted to JSON)
        [JsonIgnore]
        public string EncryptOwnerPassword
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.m_encryptOwnerPwd))
                    return Crypto.Decrypt(this.m_encryptOwnerPwd, Crypto.DefaultText);

                return null;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    this.m_encryptOwnerPwd = null;
                else
                    this.m_encryptOwnerPwd = Crypto.Encrypt(value, Crypto.DefaultText);
            }
        }

        /// <summary>
        /// CliRunner.prepareSecurity treats null or empty here as a request to pick its default
        /// algorithm from the GetPdfCryptoAlgorithms names.
        /// </summary>
        public string EncryptAlgo { get; set; }

        // the decrypted user password (should not be converted to JSON)
        [JsonIgnore]
        public string DecryptPassword
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.m_decryptPwd))
                    return Crypto.Decrypt(this.m_decryptPwd, Crypto.DefaultText);

                return null;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    this.m_decryptPwd = null;
                else if (!string.IsNullOrWhiteSpace(value))
                    this.m_decryptPwd = Crypto.Encrypt(value, Crypto.DefaultText);
            }
        }



        // the plain user password to be parsed from JSON
        [JsonProperty("EncryptUserPassword")]
        private string plainEncryptUserPassword
        {
            // Having no getter, these three properties are only read from JSON, never written. A
            // plain value and its encrypted counterpart both end in the same field, so whichever
            // Newtonsoft reads later wins.
            set { setEncryptedStringPropertyFromJson(value, setEncryptUserPassword); }
        }

        // the plain owner password to be parsed from JSON
        [JsonProperty("EncryptOwnerPassword")]
        private string plainEncryptOwnerPassword
        {
            set { setEncryptedStringPropertyFromJson(value, setEncryptOwnerPassword); }

        }

        // the plain decryption password to be parsed from JSON
        [JsonProperty("DecryptPassword")]
        private string plainDecryptPassword
        {
            set { setEncryptedStringPropertyFromJson(value, setDecryptPassword); }
        }

        /// <summary>
        /// Set only by setEncryptedStringPropertyFromJson and never reset; [NonSerialized] keeps it
        /// out of binary serialization.
        /// </summary>
        [NonSerialized]
        bool m_plainPasswordRead = false;

        /// <summary>
        /// Returns true if any password was set from a plain value when deserialized from JSON.
        /// </summary>
        internal bool HasPasswordSet() => m_plainPasswordRead;

        void setEncryptedStringPropertyFromJson(string jsonValue, Action<string> setFromPlaintext)
        {
            // null or blank passwords are ignored
            if (System.String.IsNullOrWhiteSpace(jsonValue))
                return;

            // The callback goes through a public setter that encrypts, so plaintext read from JSON
            // is never kept in a field.
            setFromPlaintext(jsonValue);
            this.m_plainPasswordRead = true;
        }

        public bool RemoveRestrictions { get; set; }

        void setEncryptUserPassword(string s) => EncryptUserPassword = s;

        void setEncryptOwnerPassword(string s) => EncryptOwnerPassword = s;

        void setDecryptPassword(string s) => DecryptPassword = s;
    }

}
