/*
 * Encrypts text or bytes with AES, using the key bytes from KEY and a new random IV on each call,
 * and keeps the results as files under dmParams.CachePath. Encrypt lays out its output as [IV
 * length in 4 bytes][IV][ciphertext] through AppendIvStr. Decrypt and Decrypt2byte split that
 * layout with ParseIv before decrypting, so they read back only what Encrypt produced. WriteToFile
 * encrypts and then writes; LoadFromFile reads and then decrypts. Both return false on failure
 * instead of throwing, and the JSON overloads convert through JsonTool and JSONObject.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class dmCrypt
{
    const string KEY = "REPLACE_WITH_32_BYTE_SECRET_KEY!";
    const string IV = "REPLACE_16B_IV__";

    static string IvStr;
    /// <summary>
    /// IV取得
    /// </summary>
    static byte[] GetIV(AesManaged am)
    {
        return am.IV;
    }
    /// <summary>
    /// IV文字列取得
    /// </summary>
    static string GetIvStr(AesManaged am)
    {
        if (IvStr != null) return IvStr;
        string v = Convert.ToBase64String(GetIV(am));
        IvStr = v.Length.ToString("D4") + v;
        return IvStr;
    }
    /// <summary>
    /// IVを付加したデータを取得
    /// </summary>
    /// <param name="body">暗号化したデータ</param>
    static byte[] AppendIvStr(AesManaged am, byte[] body)
    {
        // Example: a 16-byte IV and 32 bytes of ciphertext give 4 + 16 + 32 = 52 bytes.
        // BitConverter uses the machine's byte order here, and ParseIv reads the length back the
        // same way.
        using (MemoryStream ms = new MemoryStream())
        {
            byte[] iv = GetIV(am);
            byte[] ivLength = BitConverter.GetBytes(iv.Length);
            //先頭4バイトにIVの長さをつける
            ms.Write(ivLength, 0, ivLength.Length);
            ms.Write(iv, 0, iv.Length);
            ms.Write(body, 0, body.Length);
            return ms.ToArray();
        }
    }
    static void ParseIv(byte[] bytes, out byte[] iv, out byte[] body)
    {
        // The stream starts past the 4-byte prefix. Input shorter than 4 bytes, or a stored length
        // larger than the data, throws in this method, and the LoadFromFile methods catch that and
        // return false.
        using (MemoryStream ms = new MemoryStream(bytes, 4, bytes.Length - 4, false))
        {
            int ivLength = BitConverter.ToInt32(bytes, 0);
            iv = new byte[ivLength];
            body = new byte[bytes.Length - ivLength - 4];
            //先頭4バイトからIVの長さを取り出す
            ms.Read(iv, 0, ivLength);
            ms.Read(body, 0, (bytes.Length - ivLength - 4));
        }
    }
    public static byte[] Encrypt(string data)
    {
        byte[] key = Encoding.UTF8.GetBytes(KEY);
        byte[] encodedBytes = Encoding.UTF8.GetBytes(data);

        using (AesManaged am = new AesManaged())
        {
            // A fresh IV makes the same input encrypt to different bytes on every call, so the IV
            // has to travel inside the output for decryption.
            am.GenerateIV();
            using (ICryptoTransform encryptor = am.CreateEncryptor(key, GetIV(am)))
            {
                // AesManaged defaults to CBC with PKCS7 padding, so the ciphertext is padded to a
                // multiple of 16 bytes; for example, 20 bytes of UTF-8 become 32.
                byte[] cryptedBytes = encryptor.TransformFinalBlock(encodedBytes, 0, encodedBytes.Length);
                return AppendIvStr(am, cryptedBytes);
            }
        }
    }
    public static string Decrypt(byte[] data)
    {
        byte[] key = Encoding.UTF8.GetBytes(KEY);
        byte[] iv;
        byte[] body;
        ParseIv(data, out iv, out body);
        using (AesManaged am = new AesManaged())
        using (ICryptoTransform decryptor = am.CreateDecryptor(key, iv))
        {
            byte[] byteDecryptedData = decryptor.TransformFinalBlock(body, 0, body.Length);
            return Encoding.UTF8.GetString(byteDecryptedData);
        }

    }



    //-- Utility --//

    public static bool WriteToFile(string path, string data)
    {
        // The path is joined to CachePath by plain concatenation, with no separator added. The
        // directory is created outside the try, so a failure there throws instead of returning
        // false.
        string new_path = dmParams.CachePath + path;
        string directory = Path.GetDirectoryName(new_path);
        if(!Directory.Exists(directory)) Directory.CreateDirectory(directory);
        try {
            File.WriteAllBytes(new_path, Encrypt(data));
            return true;
        }catch {
            // Removes any partly written file, so a later load doesn't meet a truncated one.
            File.Delete(new_path);
            return false;
        }
    }
    public static bool WriteToFile(string path, JsonTool.IJsonConvetable json)
    {
        JsonTool.Writer writer = new JsonTool.Writer();
        json.Write(writer);
        // The object writes itself into the writer, and that JSON text is then encrypted like any
        // other string.
        return WriteToFile(path, writer.ToString());
    }

    public static bool LoadFromFile(string path, out string data)
    {
        string new_path = dmParams.CachePath + path;
        // A missing file gives the same result as one that fails to decrypt: false, with data set
        // to null.
        if(File.Exists(new_path) == false) {
            data = null;
            return false;
        }

        try {
            byte[] d = File.ReadAllBytes(new_path);
            data = dmCrypt.Decrypt(d);
            return true;
        }catch {
            data = null;
            return false;
        }
    }
    public static bool LoadFromFile(string path, JsonTool.IJsonConvetable data)
    {
        string dataStr;
        if (LoadFromFile(path, out dataStr)) {
            JSONObject obj = new JSONObject(dataStr);
            return data.Parse(obj);
        } else {
            return false;
        }
    }


    /// <summary>
    /// Uses the same layout as the string Encrypt, so its output also reads back with Decrypt2byte,
    /// or with Decrypt when the bytes are UTF-8 text.
    /// </summary>
    public static byte[] Encrypt(byte[] data)
    {
        byte[] key = Encoding.UTF8.GetBytes(KEY);

        using (AesManaged am = new AesManaged())
        {
            am.GenerateIV();
            using (ICryptoTransform encryptor = am.CreateEncryptor(key, GetIV(am)))
            {
                byte[] cryptedBytes = encryptor.TransformFinalBlock(data, 0, data.Length);
                return AppendIvStr(am, cryptedBytes);
            }
        }
    }

    public static byte[] Decrypt2byte(byte[] data)
    {
        byte[] key = Encoding.UTF8.GetBytes(KEY);
        byte[] iv;
        byte[] body;
        ParseIv(data, out iv, out body);
        using (AesManaged am = new AesManaged())
        using (ICryptoTransform decryptor = am.CreateDecryptor(key, iv))
        {
            return decryptor.TransformFinalBlock(body, 0, body.Length);
        }
    }

    public static bool WriteToFile(string path, byte[] data)
    {
        string new_path = dmParams.CachePath + path;
        string directory = Path.GetDirectoryName(new_path);
        if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
        try {
            File.WriteAllBytes(new_path, Encrypt(data));
            return true;
        } catch {
            File.Delete(new_path);
            return false;
        }
    }

    public static bool LoadFromFile(string path, out byte[] data)
    {
        string new_path = dmParams.CachePath + path;
        if (File.Exists(new_path) == false) {
            data = null;
            return false;
        }

        try {
            byte[] d = File.ReadAllBytes(new_path);
            // Returns the raw decrypted bytes without UTF-8 decoding, pairing with the byte[]
            // WriteToFile.
            data = dmCrypt.Decrypt2byte(d);
            return true;
        } catch {
            data = null;
            return false;
        }
    }
}
