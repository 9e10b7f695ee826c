/*
 * Keeps named values in one JSON file in the user's roaming application data folder, each value
 * serialized to JSON and encrypted with EncryptData. The file holds a plain JSON dictionary from
 * key to Base64 ciphertext; it is read once into an in-memory bag on first use and rewritten whole
 * on every save or key removal. The key is the SHA-256 hash of the machine name plus a suffix, so
 * a file from a machine with another name cannot be decrypted. One static lock covers the bag and
 * the file for every instance in the process, and failed reads wipe the file and start empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public class StatePersister : IStatePersister
    {
        private byte[] keyForEncrypt;
        /// <summary>
        /// Null until first loaded; Delete() leaves it empty rather than null, so the file is not
        /// read again afterwards.
        /// </summary>
        private Dictionary<string, string> _bag;
        /// <summary>
        /// Static, so all instances share it; Monitor locks are reentrant, which lets locked
        /// methods call LoadBag and Delete.
        /// </summary>
        private static readonly object statePersisterLock = new object();

        public StatePersister()
        {
            using (var sha256Hash = SHA256.Create())
            {
                // SHA-256 gives 32 bytes, an AES-256 key.
                keyForEncrypt = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "a"));
            }
        }
        private void LoadBag()
        {
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StatePersister.json");
            try
            {
                lock (statePersisterLock)
                {
                    if (File.Exists(filePath))
                    {
                        using (StreamReader sr = new StreamReader(filePath))
                        {
                            var json = sr.ReadToEnd();
                            if (!string.IsNullOrEmpty(json))
                            {
                                // An empty file or the JSON "null" leaves _bag null, handled
                                // below; malformed JSON throws a Newtonsoft exception not caught
                                // here, which Load catches by wiping the file.
                                _bag = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                            }
                        }
                    }
                    if (_bag == null)
                    {
                        _bag = new Dictionary<string, string>();
                    }
                }
            }
            catch (CryptographicException ex)
            {
                Delete();
                throw new SecurityPersisterException(ex.Message, ex);
            }
        }

        public T Load<T>(string key)
        {
            try
            {
                EncryptData encryptData = new EncryptData(keyForEncrypt);
                lock (statePersisterLock)
                {
                    if (_bag == null)
                    {
                        LoadBag();
                    }

                    // A missing key returns default(T) without touching the file.
                    if (_bag.ContainsKey(key))
                    {
                        // Values are stored as encrypted JSON, so reading undoes both layers.
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(encryptData.DecryptStringFromBytes(_bag[key]));
                    }
                    else
                        return default(T);
                }
            }
            catch
            {
                // Any failure, such as bad JSON, a wrong key or a value that does not deserialize
                // to T, deletes the whole file and every key in it, then returns default(T).
                Delete();
                return default(T);
            }
        }

        /// <summary>
        /// Adds or replaces the value under key, then rewrites the file from the bag; only
        /// cryptographic failures are caught, wiping the file and rethrowing as
        /// SecurityPersisterException.
        /// </summary>
        public void save<T>(T objectTopersist, string key)
        {
            try
            {
                lock (statePersisterLock)
                {
                    if (_bag == null)
                    {
                        LoadBag();
                    }
                    EncryptData encryptData = new EncryptData(keyForEncrypt);
                    string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StatePersister.json");
                    // SerializeObject never returns an empty string (null gives "null"), so
                    // EncryptStringToBytes does not reject the value.
                    if (_bag.ContainsKey(key))
                        _bag[key] = encryptData.EncryptStringToBytes(Newtonsoft.Json.JsonConvert.SerializeObject(objectTopersist));
                    else
                        _bag.Add(key, encryptData.EncryptStringToBytes(Newtonsoft.Json.JsonConvert.SerializeObject(objectTopersist)));
                    // StreamWriter truncates the file, so the serialized bag replaces its old
                    // content.
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        sw.Write(Newtonsoft.Json.JsonConvert.SerializeObject(_bag));
                    }
                }
            }
            catch (CryptographicException ex)
            {
                Delete();
                throw new SecurityPersisterException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Removes every key: the file goes and the bag becomes empty, not null.
        /// </summary>
        public void Delete()
        {

            lock (statePersisterLock)
            {
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StatePersister.json");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                _bag = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// May read the file first; a malformed file throws here, unlike Load.
        /// </summary>
        public bool ContainKey(string key)
        {
            lock (statePersisterLock)
            {
                if (_bag == null)
                {
                    LoadBag();
                }
                return _bag.ContainsKey(key);
            }
        }

        public void Delete(string key)
        {

            lock (statePersisterLock)
            {
                try
                {
                    // Does nothing if the bag has not been loaded yet, even when the file holds
                    // the key.
                    if (_bag != null && _bag.ContainsKey(key))
                    {
                        string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StatePersister.json");
                        _bag.Remove(key);
                        using (StreamWriter sw = new StreamWriter(filePath))
                        {
                            sw.Write(Newtonsoft.Json.JsonConvert.SerializeObject(_bag));
                        }
                    }
                }
                catch (CryptographicException ex)
                {
                    Delete();
                    throw new SecurityPersisterException(ex.Message, ex);
                }
            }
        }
    }
}
