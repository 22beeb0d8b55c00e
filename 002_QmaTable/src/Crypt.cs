/*
 * Generates random find keys and encrypts and decrypts request and response bodies. Encrypt turns
 * a string into UTF-8 and gzips it. It then encrypts with AES-CBC and PKCS7 padding under a fresh
 * random IV and returns the IV followed by the ciphertext. Decrypt splits that layout, decrypts,
 * gunzips and decodes UTF-8. With an empty find key the EncryptKey or DecryptKey arrays are used;
 * otherwise both directions derive the key through getEncryptKey, so matching find keys on both
 * sides select the same table entry.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

public class Crypt
{
    //暗号化キー
    public const int FIND_KEY_LENGTH = 10;
    /// <summary>
    /// Alphabet for GetFindKey, 58 characters long; each random byte is reduced modulo that length,
    /// so a byte of 200 picks index 200 % 58 = 26.
    /// </summary>
    private readonly string FindKeyChars        = "abcdefghkmnpqrstuvwxyz+ABCDEFGHJKLMNPQRSTUVWXYZ/012345679=";
    // placeholder
    private readonly   byte[] EncryptKey		= {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
    // placeholder
    private readonly   byte[] DecryptKey		= {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
    /// <summary>
    /// Table indexed by getEncryptKey; the UTF-8 bytes of the chosen entry become the AES key, so
    /// each entry must encode to 16, 24 or 32 bytes.
    /// </summary>
    private readonly    string[] EncryptKeys       = { "PLACEHOLDER_ENCRYPT_KEY_00000000"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000001"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000002"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000003"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000004"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000005"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000006"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000007"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000008"
                                                      , "PLACEHOLDER_ENCRYPT_KEY_00000009"
													};

  //==============================================================================
  // PUBLIC METHOD
  //==============================================================================

    //------------------------------------------------------------
    // @name   GetFindKey
    // @desc   付近ユーザーを探すのに使用するキーを取得する
    //------------------------------------------------------------
    public string GetFindKey()
    {
        string ret_val = string.Empty;

        int length = FIND_KEY_LENGTH;
        StringBuilder key  = new StringBuilder(length);
        byte[] randomBytes = new byte[length];
        // All ten bytes come from the cryptographic generator, which is disposed as soon as they
        // are drawn.
        using(var rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(randomBytes);
        }
        for(int i = 0; i < length; i++)
        {
            int position = randomBytes[i] % FindKeyChars.Length;
            key.Append(FindKeyChars[position]);
        }
        ret_val = key.ToString();
        return ret_val;
    }
    /// <summary>
    /// Sums the ASCII byte values of _str and takes the sum modulo the table size: for "ab", 97 +
    /// 98 = 195 and 195 % 10 = 5 picks the sixth entry. Characters outside ASCII each count as 63,
    /// the '?' that Encoding.ASCII substitutes.
    /// </summary>
    private string getEncryptKey(string _str)
    {
        int value = 0;
        byte[] bytes = Encoding.ASCII.GetBytes(_str);
        for(int i = 0, max = bytes.Length; i < max; i++)
        {
            value += bytes[i];
        }
        int index = value % EncryptKeys.Length;
        return EncryptKeys[index];
    }

    //------------------------------------------------------------
    // @name   ファイル全体を暗号化
    // @desc   サーバへのリクエスト内容を暗号化
    //------------------------------------------------------------
    public byte[] Encrypt(string _postData)
    {
        return Encrypt(_postData, string.Empty);
    }
    /// <summary>
    /// _findKey must not be null; an empty string selects EncryptKey, and any other value selects a
    /// table entry through getEncryptKey.
    /// </summary>
    public byte[] Encrypt(string _postData, string _findKey)
    {
        byte[] output = null;
        
        //暗号化なしの場合はnullを返す
        if( string.IsNullOrEmpty(_postData) )
        {
            return output;
        }
    
        // Rijndaelオブジェクトの作成、セッティング
        var rijndael = new RijndaelManaged();
        rijndael.Mode       = CipherMode.CBC;
        rijndael.Padding    = PaddingMode.PKCS7;
        rijndael.BlockSize  = 128;      // Blocksize of PHP
        if( _findKey.Length > 0 )
        {
            rijndael.Key        = Encoding.UTF8.GetBytes(getEncryptKey(_findKey));
        }
        else
        {
            rijndael.Key        = EncryptKey;
        }

        // 暗号化オブジェクトを作成する
        var encryptor = rijndael.CreateEncryptor();
        
        // Compression happens before encryption, so Decrypt must decrypt first and gunzip second.
        byte[] byteHttp = Utils.EncodeGZip(Encoding.UTF8.GetBytes(_postData));

        using(var memoryStream = new System.IO.MemoryStream())
        {
            using(var cryptStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                cryptStream.Write(byteHttp, 0, byteHttp.Length);
                // Writes the final PKCS7-padded block; without it the last partial block would be
                // missing from memoryStream.
                cryptStream.FlushFinalBlock();
            }
            var cipherBytes = memoryStream.ToArray();
            // The IV was generated at random when the encryptor was created; reading it again
            // returns that same IV.
            var iv          = rijndael.IV;

            // The layout is IV then ciphertext: a 16-byte IV and 20 bytes of gzip data padded to
            // 32 give 48 bytes, and Decrypt reads the IV back from the front.
            output = new byte[iv.Length + cipherBytes.Length];
            iv.CopyTo(output, 0);
            cipherBytes.CopyTo(output, iv.Length);
        }
        
        encryptor.Dispose();
        encryptor = null;
        rijndael = null;

        return output;


    }

    public string Decrypt(ref byte[ ] _response)
    {
        return Decrypt(ref _response, string.Empty);
    }

    //------------------------------------------------------------
    // @name   ファイル全体を復号
    //------------------------------------------------------------
    public string Decrypt(ref byte[ ] _response, string _findKey)
    {
        string output = string.Empty;

        // Null or empty input yields an empty string; _findKey must not be null, and an empty one
        // selects DecryptKey.
        if( _response == null || _response.Length <= 0 )
        {
            return output;
        }

        var rijndael = new RijndaelManaged();
        rijndael.Mode   = CipherMode.CBC;
        rijndael.Padding = PaddingMode.PKCS7;
        rijndael.KeySize    = 256;
        rijndael.BlockSize  = 128;

        byte[] decryptKey = null;
        if( _findKey.Length > 0 )
        {
            decryptKey = Encoding.UTF8.GetBytes(getEncryptKey(_findKey));
        }
        else
        {
            decryptKey = DecryptKey;
        }

        // Only the length of the generated IV is used, 16 bytes for a 128-bit block; the real IV
        // is copied from the front of _response, which must be at least that long.
        var ivLength = rijndael.IV.Length;
        
        var iv = new byte[ivLength];
        System.Array.Copy(_response, 0, iv, 0, ivLength);
        
        var cipherBytes = new byte[_response.Length - ivLength];
        System.Array.Copy(_response, ivLength, cipherBytes, 0, _response.Length - ivLength);

        var decryptor = rijndael.CreateDecryptor(decryptKey, iv);

        using (var memoryStream = new System.IO.MemoryStream(cipherBytes))
        {
            using (var cryptStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            {
                // Sized to the ciphertext length, which is never smaller than the unpadded
                // plaintext; the loop repeats Read until it returns 0 so a short read does not
                // truncate the data.
                var decryptedBytes = new byte[_response.Length - ivLength];
                for (int read = 0, n; (n = cryptStream.Read(decryptedBytes, read, decryptedBytes.Length - read)) > 0; read += n) { }
                output = Encoding.UTF8.GetString(Utils.DecodeGZip(decryptedBytes));
            }
        }

        return output;
    }

}
