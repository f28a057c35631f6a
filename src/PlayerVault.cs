/*
 * Keeps a process-wide key/value store of player data in memory and persists it to an encrypted,
 * signed file with a one-deep backup. The first typed getter or setter lazily loads the file into
 * the shared dictionary through DoLoad, LoadBytes and Read. Setters only change memory until Save
 * serializes the dictionary, signs and encrypts it with Sign, moves the old file to a backup and
 * writes the new one, then may push the same bytes to Google Play Games saved games. Values are
 * raw bytes, so each getter decodes with the type its matching setter wrote and falls back to a
 * default on any mismatch.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using Fabric.Crashlytics;

public class PlayerVault
{
    /// <summary>
    /// Marks the current file layout. LoadBytes treats a file that does not start with these bytes
    /// as the older layout, whose length field sits at offset 0.
    /// </summary>
    private static readonly byte[] MAGIC_PREFIX = new byte[] { 0x55, 0x55, 0x55, 0x55 };
    /// <summary>
    /// Written as the byte right after the prefix. LoadBytes skips it by offset and does not check
    /// its value.
    /// </summary>
    private static readonly byte ENC_CODE = 0x02;
    // placeholder: supply the real signing salt
    private static readonly byte[] HASH_BYTES = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                             0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                                             0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                             0x00, 0x00, 0x00, 0x00, 0x00 };
    // placeholder: supply the real encryption key
    private static readonly byte[] ENC_BYTES = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    // placeholder: supply the real initialization vector
    private static readonly byte[] IV_BYTES = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    public static readonly string ksCloudSavePrefix = "save_";
    /// <summary>
    /// The size of an MD5 hash. Sign places its two 8-byte halves before and after the payload, and
    /// Read checks them there.
    /// </summary>
    private static readonly int signatureLength = 16;

    /// <summary>
    /// Becomes true only when a load succeeds, and _Load never resets it.
    /// </summary>
    static bool mDataLoaded = false;
    /// <summary>
    /// Null until the first load. Clear and LoadBytes use it directly and throw
    /// NullReferenceException if nothing has loaded yet. The other accessors load on demand, and
    /// Save does nothing while it is null.
    /// </summary>
    static Dictionary<string, byte[]> mData = null;
    private static readonly string msFileName = "playerdata";
    /// <summary>
    /// Appended to the main path to name the backup. Save moves the previous file there before
    /// writing, and DoLoad reads it when the main file fails.
    /// </summary>
    private static readonly string msFileNameBakSuffix = ".0";
    private static readonly int ksMaxSavingRetries = 3;
    /// <summary>
    /// Serializes the backup rotation and the file write, so two saves cannot interleave their move
    /// and write steps.
    /// </summary>
    private static object msWriteLock = new object();

    public static bool DataLoaded
    {
        get
        {
            // Reading this triggers the lazy load, so it reports false only when neither the main
            // file nor the backup could be parsed.
            _LoadIfNotLoaded();
            return mDataLoaded;
        }
    }

    public static void Clear()
    {
        // This empties memory only. The file keeps its contents until the next Save writes the
        // empty store as a single comma.
        mData.Clear();
    }

    /// <summary>
    /// Parses a whole file image into mData and reports success. The image holds the prefix and
    /// format byte (new layout only), a 4-byte payload length in BitConverter order, then the
    /// DES-encrypted signed block that Read verifies.
    /// </summary>
    public static bool LoadBytes(byte[] bytes)
    {
        // This clear runs before the try, so any failure below leaves the store empty or holding
        // only the pairs added before the error.
        mData.Clear();
        try
        {
            // Images too short for the length field stop here. Images that pass but are too short
            // for their layout fail inside the try instead.
            if (bytes.Length < 4)
            {
                return false;
            }
            bool newFormat = true;
            for (int i = 0; i < MAGIC_PREFIX.Length; i++)
            {
                if (bytes[i] != MAGIC_PREFIX[i])
                {
                    newFormat = false;
                    break;
                }
            }
            int offset = 0;
            if (newFormat)
            {
                // Skips the four prefix bytes and the format byte, so the length is read at offset
                // 5; old-layout files have it at 0.
                offset = 5;
            }
            int size = BitConverter.ToInt32(bytes, offset);
            // Rejects a declared size larger than the rest of the image. For example, a 40-byte
            // new-layout file can declare at most 35.
            if (size > bytes.Length - offset)
            {
                return false;
            }
            offset += 4;
            // Decrypts everything after the length field and returns exactly size bytes of
            // verified payload, or null when either hash half does not match.
            byte[] data = Read(bytes, offset, bytes.Length - offset, size);
            if (data == null)
            {
                return false;
            }
            string str = System.Text.UTF8Encoding.UTF8.GetString(data, 0, data.Length);
            // A lone comma is how Save writes an empty store.
            if (str == ",")
            {
                return true;
            }
            // The payload alternates key and Base64 value. Base64 has no commas and CheckKey bans
            // them in keys, so the split is unambiguous. An odd part count throws on parts[i + 1]
            // and a repeated key makes Add throw; both land in the catch below.
            string[] parts = str.Split(new char[] { ',' });
            for (int i = 0; i < parts.Length; i += 2)
            {
                mData.Add(parts[i], Convert.FromBase64String(parts[i + 1]));
            }
        }
        catch (Exception e)
        {
            // Reports to Crashlytics and returns false, so DoLoad can fall back to the backup
            // file.
            Crashlytics.RecordCustomException("PlayerVaultLoadBytes", e.Message, e.StackTrace);
            return false;
        }
        return true;
    }

    public static string FilePath
    {
        get
        {
            string path = null;
            try
            {
                // This directory is preferred. Any exception or a null result falls back to
                // Unity's persistent data path.
                path = BundleVersionBindings.FilesDir;
            }
            catch (Exception)
            {
            }
            if (path == null)
            {
                path = Application.persistentDataPath;
            }
            return Path.Combine(path, msFileName);
        }
    }

    private static bool DoLoad()
    {
        // The dictionary is replaced outright, so a failed load leaves an empty store rather than
        // null, and later accessors will not try to load again.
        mData = new Dictionary<string, byte[]>();
        bool loaded = false;
        string path = null;
        try
        {
            path = BundleVersionBindings.FilesDir;
        }
        catch (Exception)
        {
        }
        if (path == null)
        {
            path = Application.persistentDataPath;
        }
        string filePath = Path.Combine(path, msFileName);
        if (!loaded && File.Exists(filePath))
        {
            try
            {
                loaded = LoadBytes(File.ReadAllBytes(filePath));
            }
            catch (Exception e)
            {
                Crashlytics.RecordCustomException("PlayerVaultDoLoad", e.Message, e.StackTrace);
            }
        }
        if (!loaded)
        {
            if (File.Exists(filePath))
            {
                // A main file that exists but cannot be parsed is logged and deleted. Otherwise
                // the next Save would rotate the corrupt file over the backup that is read below.
                GameScene.LogEvent("CorruptVault");
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception)
                {
                }
            }
            // The backup is tried only after the main file has failed. If it also fails, DoLoad
            // returns false with whatever LoadBytes left, usually an empty store.
            string backupFilePath = filePath + msFileNameBakSuffix;
            if (File.Exists(backupFilePath))
            {

                try
                {
                    loaded = LoadBytes(File.ReadAllBytes(backupFilePath));
                }
                catch (Exception e)
                {
                    Crashlytics.RecordCustomException("PlayerVaultBackupLoadFailed", e.Message, e.StackTrace);
                }
            }
        }
        return loaded;
    }

    private static bool _Load()
    {
        bool changesLoaded = DoLoad();
        // Sticky: a later failed load never turns an earlier success back to false.
        mDataLoaded = mDataLoaded || changesLoaded;

        return changesLoaded;
    }

    public static void Save(bool forceSavingInMainThread = false)
    {
        // Nothing was ever loaded, so Save returns without touching the file on disk.
        if (mData == null)
        {
            return;
        }

        MemoryStream mem = new MemoryStream();
        // An empty dictionary is written as a single comma, the marker LoadBytes recognizes as an
        // empty store.
        if (mData.Count == 0)
        {
            mem.WriteByte((byte) ',');
        }
        else
        {
            bool first = true;
            foreach (KeyValuePair<string, byte[]> item in mData)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    mem.WriteByte((byte) ',');
                }
                // Each entry becomes key, comma, Base64 value, joined to the previous entry by a
                // comma. For example, SetLong("Dynamite", 5) yields Dynamite,BQAAAAAAAAA= on a
                // little-endian platform.
                byte[] keyBytes = UTF8Encoding.UTF8.GetBytes(item.Key);
                byte[] valueBytes = UTF8Encoding.UTF8.GetBytes(Convert.ToBase64String(item.Value));
                mem.Write(keyBytes, 0, keyBytes.Length);
                mem.WriteByte((byte) ',');
                mem.Write(valueBytes, 0, valueBytes.Length);
            }
        }
        forceSavingInMainThread = true;
        bool pRunningInBackground = !forceSavingInMainThread;
        string pFilePath = FilePath;
        // Builds the file image in the order LoadBytes reads it: prefix, format byte, payload
        // length, then the encrypted block from Sign.
        System.Action saveRoutine = () =>
        {
            // GetBuffer returns the stream's whole backing array, which can be longer than the
            // bytes written, so the written length is passed alongside it.
            int memLen = (int)mem.Length;
            byte[] memBytes = mem.GetBuffer();
            byte[] signature = Sign(memBytes, memLen);
            byte[] memLenBytes = BitConverter.GetBytes(memLen);
            MemoryStream store = new MemoryStream();
            store.Write(MAGIC_PREFIX, 0, MAGIC_PREFIX.Length);
            store.WriteByte(ENC_CODE);
            store.Write(memLenBytes, 0, memLenBytes.Length);
            store.Write(signature, 0, signature.Length);
            lock (msWriteLock)
            {
                // save the old data as backup (if any)
                if (File.Exists(pFilePath))
                {
                    try
                    {
                        // The old backup is deleted first because File.Move fails when the target
                        // exists. Both steps swallow errors, so a failed rotation still lets the
                        // write go ahead.
                        File.Delete(pFilePath + msFileNameBakSuffix);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        File.Move(pFilePath, pFilePath + msFileNameBakSuffix);
                    }
                    catch (Exception)
                    {
                    }
                }

                int remainingSavingAttempts = ksMaxSavingRetries;
                do
                {
                    try
                    {
                        // FileMode.Create truncates an existing file. If the rotation above moved
                        // it away, a fresh file is created.
                        using (FileStream fs = new FileStream(pFilePath, FileMode.Create))
                        {
                            fs.Write(store.GetBuffer(), 0, (int)store.Length);
                            fs.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!pRunningInBackground)
                        {
                            // A failed write is only logged; Save has no return value to report
                            // it.
                            Debug.LogException(ex);
                        }
                    }

                    // verify the save integrity to circumvent rare cases of leaving an incompletely saved player vault,
                    // which might destroy user saved progress.
                    // Only done for background saving to avoid unnecessary overhead of the main save routine.
                    if (pRunningInBackground)
                    {
                        bool saveDataCorrupted = true;
                        try
                        {
                            byte[] savedData = File.ReadAllBytes(pFilePath);

                            // test if the save data matches to our source inputs
                            {
                                int streamPartBeginOffset = memLenBytes.Length + MAGIC_PREFIX.Length + 1;
                                saveDataCorrupted = (savedData.Length != streamPartBeginOffset + signature.Length);

                                // test prefix
                                for (int i = 0; !saveDataCorrupted && i < MAGIC_PREFIX.Length; i++)
                                {
                                    if (MAGIC_PREFIX[i] != savedData[i])
                                    {
                                        saveDataCorrupted = true;
                                        break;
                                    }
                                }

                                if (!saveDataCorrupted && savedData[MAGIC_PREFIX.Length] != ENC_CODE)
                                {
                                    saveDataCorrupted = true;
                                }

                                // test mem length
                                for (int i = 0; !saveDataCorrupted && i < memLenBytes.Length; i++)
                                {
                                    if (memLenBytes[i] != savedData[i + MAGIC_PREFIX.Length + 1])
                                    {
                                        saveDataCorrupted = true;
                                        break;
                                    }
                                }

                                // test signature
                                for (int i = 0; !saveDataCorrupted && i < signature.Length; i++)
                                {
                                    if (savedData[i + streamPartBeginOffset] != signature[i])
                                    {
                                        saveDataCorrupted = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            saveDataCorrupted = true;
                        }
                        if (!saveDataCorrupted)
                        {
                            // we're done
                            break;
                        }
                        else
                        {
                            Debug.LogError("Failed to save player data. retrying...");
                            remainingSavingAttempts--;
                        }
                    }
                }
                while (pRunningInBackground && remainingSavingAttempts > 0);
            }

            //cloud save
            if (!pRunningInBackground) // save cloud only if this save request is from main thread
            {
                // The cloud upload needs an install id, saved-game metadata from GameSession, a
                // signed-in user and a saved-game client. If any of these is missing, the upload
                // is skipped without error.
                string installId = GetString("InstallId");

                if (installId != null)
                {
                    // Copies exactly the written bytes, because the stream's buffer can carry
                    // unused capacity past its length.
                    byte[] finalBytes = new byte[store.Length];
                    Buffer.BlockCopy(store.GetBuffer(), 0, finalBytes, 0, (int) store.Length);

                    if (GameSession.SavedGameMetadata != null)
                    {
                        // GameTime is read as whole seconds and sent as the played time, which the
                        // conflict strategy below compares.
                        TimeSpan totalPlaytime = TimeSpan.FromSeconds(GetLong("GameTime"));

                        if (Social.localUser.authenticated)
                        {
                            GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
                            if (savedGameClient != null)
                            {
                                Action<GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata> writeSaveData = game =>
                                {
                                    var updateBuilder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder();
                                    updateBuilder = updateBuilder.WithUpdatedPlayedTime(totalPlaytime);
                                    var metadataUpdate = updateBuilder.Build();

                                    // Only success is logged; a failed commit is ignored and not
                                    // retried.
                                    savedGameClient.CommitUpdate(game, metadataUpdate, finalBytes, (stateStatus, state) =>
                                    {
                                        if (stateStatus == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                                        {
                                            Debug.Log("[PlayerVault] Successfully saved to cloud");
                                        }
                                    });
                                };

                                if (GameSession.SavedGameMetadata.IsOpen)
                                {
                                    writeSaveData(GameSession.SavedGameMetadata);
                                }
                                else
                                {
                                    // A closed snapshot is reopened first, and on conflict the
                                    // version with the longest playtime wins. Only a successful
                                    // open leads to the commit.
                                    savedGameClient.OpenWithAutomaticConflictResolution(GameSession.SavedGameMetadata.Filename,
                                    GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
                                    GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime,
                                    (openStatus, game) =>
                                    {
                                        if (openStatus == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                                        {
                                            writeSaveData(game);
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
            }
        };

        // run the save routine on this thread or push it to the thread pool
        if (forceSavingInMainThread)
        {
            // This branch runs the routine synchronously, so the file is written before Save
            // returns.
            saveRoutine();
        }
        else
        {
            System.Threading.ThreadPool.QueueUserWorkItem((a) =>
            {
                saveRoutine();
            });
        }
    }

    public static void Load()
    {
        // An earlier getter or setter has already loaded implicitly, so this only warns and does
        // not reload.
        if (mData != null)
        {
            Debug.Log("WARNING: PlayerVault already loaded before explicit loading call.");
        }
        if (mData == null)
        {
            _Load();
        }
    }

    private static void _LoadIfNotLoaded()
    {
        // Every typed accessor funnels through here. Because DoLoad always leaves mData non-null,
        // the file is read at most once per process.
        if (mData == null)
        {
            Debug.Log("WARNING: PlayerVault loaded implicitly... might be missing default values.");
            _Load();
        }
    }

    public static byte[] Sign(byte[] bytes, int bytesLength)
    {
        // The hash covers the payload followed by HASH_BYTES, so Read must append the same bytes
        // to reproduce it.
        byte[] combined = new byte[bytesLength + HASH_BYTES.Length];
        Buffer.BlockCopy(bytes, 0, combined, 0, bytesLength);
        Buffer.BlockCopy(HASH_BYTES, 0, combined, bytesLength, HASH_BYTES.Length);
        MD5Managed md5 = new MD5Managed();
        byte[] hash = md5.ComputeHash(combined);
        byte[] dataToEncrypt = new byte[bytes.Length + hash.Length];
        // The hash is split around the payload. For a 100-byte payload the plaintext starts with 8
        // hash bytes, then the 100 payload bytes, then the other 8 hash bytes.
        Buffer.BlockCopy(hash, 0, dataToEncrypt, 0, hash.Length / 2);
        Buffer.BlockCopy(bytes, 0, dataToEncrypt, hash.Length / 2, bytesLength);
        Buffer.BlockCopy(hash, hash.Length / 2, dataToEncrypt, hash.Length / 2 + bytesLength, hash.Length / 2);

        // DES in CBC mode with the fixed key and IV. The padded cipher accepts any length, and
        // Read must use the same settings to reverse it.
        Crypto.BufferedBlockCipher cipher = new Crypto.PaddedBufferedBlockCipher(new Crypto.CbcBlockCipher(new Crypto.DesEngine()));
        cipher.Init(true, new Crypto.ParametersWithIV(new Crypto.KeyParameter(ENC_BYTES), IV_BYTES));

        return cipher.DoFinal(dataToEncrypt);
    }

    public static byte[] Read(byte[] encBytes, int offset, int srcLen, int dataLen)
    {
        if (encBytes == null)
        {
            return null;
        }
        try
        {
            Crypto.BufferedBlockCipher cipher = new Crypto.PaddedBufferedBlockCipher(new Crypto.CbcBlockCipher(new Crypto.DesEngine()));
            cipher.Init(false, new Crypto.ParametersWithIV(new Crypto.KeyParameter(ENC_BYTES), IV_BYTES));
            byte[] decryptedData = cipher.DoFinal(encBytes, offset, srcLen);
            byte[] data = new byte[dataLen];
            // Skips the leading 8 hash bytes and takes dataLen payload bytes. A dataLen past the
            // decrypted end makes BlockCopy throw, which ends in null.
            Buffer.BlockCopy(decryptedData, signatureLength / 2, data, 0, dataLen);
            byte[] combined = new byte[data.Length + HASH_BYTES.Length];
            Buffer.BlockCopy(data, 0, combined, 0, data.Length);
            Buffer.BlockCopy(HASH_BYTES, 0, combined, data.Length, HASH_BYTES.Length);
            MD5Managed md5 = new MD5Managed();
            byte[] hash = md5.ComputeHash(combined);
            // Compares hash bytes 0 to 7 with the leading bytes and bytes 8 to 15 with those right
            // after the payload. With dataLen 100, the second half sits at offsets 108 to 115.
            for (int i = 0; i < signatureLength / 2; i++)
            {
                if (decryptedData[i] != hash[i] || decryptedData[i + signatureLength / 2 + dataLen] != hash[i + signatureLength / 2])
                {
                    return null;
                }
            }
            return data;
        }
        catch (Exception)
        {
            // Any decryption or padding failure is treated the same as a hash mismatch.
            return null;
        }
    }

    private static void _SetData(string key, byte[] data)
    {
        // Indexer assignment overwrites an existing key instead of throwing as Add would.
        mData[key] = data;
    }

    private static bool _TryGetData(string key, out byte[] data)
    {
        return mData.TryGetValue(key, out data);
    }

    private static bool _DeleteData(string key)
    {
        return mData.Remove(key);
    }

    public static void CheckKey(string key)
    {
        // A comma in a key would split it across fields when LoadBytes splits the saved payload.
        if (key.Contains(",") || key.Contains(":"))
        {
            throw new ArgumentException("Invalid key/value: may not contain ',' or ':'");
        }
    }

    public static bool KeyExists(string key)
    {
        _LoadIfNotLoaded();
        try
        {
            byte[] ignore; 
            // The catch covers a null key, for which Dictionary.TryGetValue throws.
            return _TryGetData(key, out ignore);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static void SetLong(string key, long value)
    {
        CheckKey(key);
        _LoadIfNotLoaded();
        // Stored as the 8 bytes from BitConverter, in platform byte order.
        _SetData(key, BitConverter.GetBytes(value));
    }

    public static long GetLong(string key, long defaultValue)
    {
        _LoadIfNotLoaded();
        try
        {
            byte[] data;
            if (!_TryGetData(key, out data))
            {
                return defaultValue;
            }
            // A value of another type fails here. For example, a 1-byte bool makes ToInt64 throw,
            // and the catch returns defaultValue.
            return BitConverter.ToInt64(data, 0);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static long GetLong(string key)
    {
        return GetLong(key, 0);
    }

    public static void SetBool(string key, bool value)
    {
        CheckKey(key);
        _LoadIfNotLoaded();
        _SetData(key, BitConverter.GetBytes(value));
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        _LoadIfNotLoaded();
        try
        {
            byte[] data;
            if (!_TryGetData(key, out data))
            {
                return defaultValue;
            }
            // Reads only the first byte, so a value written by SetLong counts as true when that
            // byte is non-zero; on a little-endian platform, 256 reads as false.
            return BitConverter.ToBoolean(data, 0);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static bool GetBool(string key)
    {
        return GetBool(key, false);
    }

    public static void SetJSONObject(string key, object value)
    {
        CheckKey(key);
        _LoadIfNotLoaded();
        string json = MicroJSON.jsonEncode(value);
        // Stored as UTF-8 text: json: followed by Base64 of the JSON text. GetJSONObject relies on
        // that prefix to recognize the value.
        _SetData(key, UTF8Encoding.UTF8.GetBytes("json:" + Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(json))));
    }

    public static void SetJSONArray(string key, ArrayList array)
    {
        SetJSONObject(key, array);
    }

    public static object GetJSONObject(string key, object defaultValue = null)
    {
        _LoadIfNotLoaded();
        try
        {
            byte[] data;
            if (!_TryGetData(key, out data))
            {
                return defaultValue;
            }
            string dataString = UTF8Encoding.UTF8.GetString(data, 0, data.Length);
            // Values written by the other setters lack the prefix and yield defaultValue, as does
            // JSON that decodes to null or throws. Substring(5) drops the five prefix characters.
            if (dataString.StartsWith("json:"))
            {
                byte[] bytes = Convert.FromBase64String(dataString.Substring(5));
                char[] chars = UTF8Encoding.UTF8.GetChars(bytes, 0, bytes.Length);
                object json = MicroJSON.jsonDecode(chars);
                if (json != null)
                {
                    return json;
                }
            }
        }
        catch (Exception)
        {
        }
        return defaultValue;
    }

    public static ArrayList GetJSONArray(string key, bool defaultToEmptyArray = true)
    {
        // A stored value of another JSON type fails the as-cast. For example, a dictionary under
        // this key returns a new empty list when defaultToEmptyArray is true.
        ArrayList result = GetJSONObject(key, null) as ArrayList;
        if (result == null && defaultToEmptyArray)
        {
            return new ArrayList();
        }
        else
        {
            return result;
        }
    }

    public static System.Collections.Hashtable GetJSONDictionary(string key, bool defaultToEmptyHashtable = true)
    {
        // Same pattern as GetJSONArray: a non-dictionary value or a missing key gives a new empty
        // Hashtable unless defaultToEmptyHashtable is false.
        System.Collections.Hashtable result = GetJSONObject(key, null) as System.Collections.Hashtable;
        if (result == null && defaultToEmptyHashtable)
        {
            return new System.Collections.Hashtable();
        }
        else
        {
            return result;
        }
    }

    public static void SetString(string key, string value)
    {
        // Null values are ignored entirely: the key keeps its old value and is neither validated
        // nor loaded.
        if (value == null)
        {
            return;
        }
        CheckKey(key);
        _LoadIfNotLoaded();
        _SetData(key, System.Text.UTF8Encoding.UTF8.GetBytes(value));
    }

    public static string GetString(string key, string defaultValue)
    {
        _LoadIfNotLoaded();
        try
        {
            byte[] data;
            if (!_TryGetData(key, out data))
            {
                return defaultValue;
            }
            // Any stored bytes decode as text, so reading a key written by SetLong returns its
            // bytes decoded as UTF-8 rather than the default.
            return System.Text.UTF8Encoding.UTF8.GetString(data, 0, data.Length);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static string GetString(string key)
    {
        return GetString(key, null);
    }

    public static bool DeleteKey(string key)
    {
        CheckKey(key);
        _LoadIfNotLoaded();

        // True only when the key existed. Like the setters, this changes memory only until Save
        // runs.
        return _DeleteData(key);
    }

    public static void SetSet(string key, string[] valueSet)
    {
        CheckKey(key);
        _LoadIfNotLoaded();
        // An empty set deletes the key, so GetSet returns an empty array instead of an array
        // holding one empty string.
        if (valueSet.Length > 0)
        {
            // Elements are comma-joined, so each element must be comma-free to come back as one
            // element; AddToSet enforces this through CheckKey.
            _SetData(key, System.Text.UTF8Encoding.UTF8.GetBytes(String.Join(",", valueSet)));
        }
        else
        {
            _DeleteData(key);
        }
    }

    public static string[] GetSet(string key)
    {
        _LoadIfNotLoaded();
        try
        {
            byte[] data;
            if (!_TryGetData(key, out data))
            {
                return new string[0];
            }
            string dataString = System.Text.UTF8Encoding.UTF8.GetString(data, 0, data.Length);
            // For example, a stored a,b,c comes back as three elements.
            return dataString.Split(new char[] { ',' });
        }
        catch (Exception)
        {
            return new string[0];
        }
    }

    public static bool IsInSet(string key, string value)
    {
        string[] set = GetSet(key);
        // A linear search over a fresh list. A missing key gives false, since GetSet then returns
        // an empty array.
        return new List<string>(set).Contains(value);
    }

    public static void AddToSet(string key, string value)
    {
        // The value goes through CheckKey because a comma in it would split it into two elements
        // on the next GetSet.
        CheckKey(value);
        List<string> list = new List<string>(GetSet(key));
        if (!list.Contains(value))
        {
            list.Add(value);
        }
        // The whole set is rewritten even when the value was already present.
        SetSet(key, list.ToArray());

    }

    public static void RemoveFromSet(string key, string value)
    {
        List<string> list = new List<string>(GetSet(key));
        // Only the first match is removed, and the set is rewritten only when something was
        // removed. Removing the last element deletes the key through SetSet.
        if (list.Remove(value))
        {
            SetSet(key, list.ToArray());
        }
    }
}
