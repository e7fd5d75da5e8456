using System;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;

public class EncryptHashClass
{
    // 64 bit keys (placeholder values, supply the real key)
    private static byte[] KEY_64 = new byte[] {
        1,
        2,
        3,
        4,
        5,
        6,
        7,
        8
    };
    public const string ENCRYPT_KEY = "ENCRYPT_KEY_PLACEHOLDER";
    private static byte[] IV_64 = new byte[] {
        55,
        103,
        246,
        79,
        36,
        99,
        167,
        3
    };
    // 192 bit keys (placeholder values, supply the real key)
    private static byte[] KEY_192 = new byte[] {
        1,
        2,
        3,
        4,
        5,
        6,
        7,
        8,
        9,
        10,
        11,
        12,
        13,
        14,
        15,
        16,
        17,
        18,
        19,
        20,
        21,
        22,
        23,
        24
    };
    private static byte[] IV_192 = new byte[] {
        55,
        103,
        246,
        79,
        36,
        99,
        167,
        3,
        42,
        5,
        62,
        83,
        184,
        7,
        209,
        13,
        145,
        23,
        200,
        58,
        173,
        10,
        121,
        222
    };

    public static string HashStrMD5(string sCleanString)
    {
        try
        {
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sCleanString, "md5").ToString().ToUpper();
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    public static string HashStringSha1(string sString)
    {
        try
        {
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sString, "sha1").ToString().ToUpper();
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    private const char vbNullChar = '\0';
    private static ICryptoTransform GetAES128Transform(string password, bool AsDecryptor)
    {
        var Provider = new SHA256CryptoServiceProvider();
        var Hash = Provider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(password));

        var KeyBytes = new byte[16];
        var IVBytes = new byte[16];
        Buffer.BlockCopy(Hash, 0, KeyBytes, 0, 16);

        if (AsDecryptor)
        {
            return new System.Security.Cryptography.AesCryptoServiceProvider().CreateDecryptor(KeyBytes, IVBytes);
        }
        else
        {
            return new System.Security.Cryptography.AesCryptoServiceProvider().CreateEncryptor(KeyBytes, IVBytes);
        }
    }

    public static string AES128_Encrypt(string Value, string Password)
    {
        byte[] ValueBytes = System.Text.Encoding.Unicode.GetBytes(Value);
        using (ICryptoTransform ct = GetAES128Transform(Password, false))
        {
            var encValues = ct.TransformFinalBlock(ValueBytes, 0, ValueBytes.Length);
            return Convert.ToBase64String(encValues);
        }
    }

    public static string AES128_Decrypt(string Value, string Password)
    {
        byte[] ValueBytes = Convert.FromBase64String(Value);
        using (ICryptoTransform ct = GetAES128Transform(Password, true))
        {
            var decValuesBytes = ct.TransformFinalBlock(ValueBytes, 0, ValueBytes.Length);
            return System.Text.Encoding.Unicode.GetString(decValuesBytes);
        }
    }


    public string Encrypt(string value)
    {
        if ((!string.IsNullOrEmpty(value)))
        {
            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DES.CreateEncryptor(KEY_64, IV_64), System.Security.Cryptography.CryptoStreamMode.Write);
            System.IO.StreamWriter sWriter = new System.IO.StreamWriter(cStream);
            sWriter.Write(value);
            sWriter.Flush();
            cStream.FlushFinalBlock();
            mStream.Flush();
            return Convert.ToBase64String(mStream.GetBuffer(), 0, Convert.ToInt32(mStream.Length));
        }
        else
        {
            return string.Empty;
        }
    }

    public string Decrypt(string value)
    {
        if ((!string.IsNullOrEmpty(value)))
        {
            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
            byte[] buffer = Convert.FromBase64String(value);
            System.IO.MemoryStream mStream = new System.IO.MemoryStream(buffer);
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DES.CreateDecryptor(KEY_64, IV_64), System.Security.Cryptography.CryptoStreamMode.Read);
            System.IO.StreamReader sReader = new System.IO.StreamReader(cStream);
            return sReader.ReadToEnd();
        }
        else
        {
            return string.Empty;
        }
    }

    public string EncryptTripleDES(string value)
    {
        if ((!string.IsNullOrEmpty(value)))
        {
            System.Security.Cryptography.TripleDESCryptoServiceProvider DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DES.CreateEncryptor(KEY_192, IV_192), System.Security.Cryptography.CryptoStreamMode.Write);
            System.IO.StreamWriter sWriter = new System.IO.StreamWriter(cStream);
            sWriter.Write(value);
            sWriter.Flush();
            cStream.FlushFinalBlock();
            mStream.Flush();
            return Convert.ToBase64String(mStream.GetBuffer(), 0, Convert.ToInt32(mStream.Length));
        }
        else
        {
            return string.Empty;
        }
    }

    public string DecryptTripleDES(string value)
    {
        if ((!string.IsNullOrEmpty(value)))
        {
            System.Security.Cryptography.TripleDESCryptoServiceProvider DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            byte[] buffer = Convert.FromBase64String(value);
            System.IO.MemoryStream mStream = new System.IO.MemoryStream(buffer);
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DES.CreateDecryptor(KEY_192, IV_192), System.Security.Cryptography.CryptoStreamMode.Read);
            System.IO.StreamReader sReader = new System.IO.StreamReader(cStream);
            return sReader.ReadToEnd();
        }
        else
        {
            return string.Empty;
        }
    }

    public string EncryptString128Bit(string vstrTextToBeEncrypted, string vstrEncryptionKey = "")
    {
        // Template String Encryption

        // List of Class Variables
        byte[] bytValue = null;

        byte[] bytKey = null;
        byte[] bytEncrypted = null;

        byte[] IV = new byte[] {
            0x79,
            0xF1,
            0xA,
            0x1,
            0x84,
            0x4A,
            0xB,
            0x27,
            0xFF,
            0x5B,
            0x2D,
            0x4E,
            0xE,
            0xD3,
            0x16,
            0x3E
        };

        int intLength = 0;
        int intRemaining = 0;

        MemoryStream objMemoryStream = new MemoryStream();
        CryptoStream objCryptoStream = null;
        RijndaelManaged objRijndaelManaged = null;

        if (vstrEncryptionKey == string.Empty)
            vstrEncryptionKey = ENCRYPT_KEY;

        vstrTextToBeEncrypted = StripNullCharacters(vstrTextToBeEncrypted);
        bytValue = System.Text.Encoding.Default.GetBytes(vstrTextToBeEncrypted.ToCharArray());

        intLength = vstrEncryptionKey.Length;
        if (intLength >= 0x20)
        {
            // Encryption Key is Too Long so Truncate
            vstrEncryptionKey = vstrEncryptionKey.Substring(0, Math.Min(0x20, vstrEncryptionKey.Length));
        }
        else
        {
            // Determine the number of Blanks to Attach to the Encryption Key
            intLength = vstrEncryptionKey.Length;
            intRemaining = 0x20 - intLength;
            vstrEncryptionKey = vstrEncryptionKey + Strings.StrDup(intRemaining, "X");
        }

        // Encryption Key must be 256 bits long (32 bytes) 
        // If it is Longer than 32 Bytes it will Automatically be Truncated
        bytKey = System.Text.Encoding.Default.GetBytes(vstrEncryptionKey.ToCharArray());

        // Create our Encryptor          
        objRijndaelManaged = new RijndaelManaged();

        try
        {
            // Encrypt the String           
            objCryptoStream = new CryptoStream(objMemoryStream, objRijndaelManaged.CreateEncryptor(bytKey, IV), CryptoStreamMode.Write);
            objCryptoStream.Write(bytValue, 0, bytValue.Length);

            objCryptoStream.FlushFinalBlock();
            bytEncrypted = objMemoryStream.ToArray();
            objMemoryStream.Close();
            objCryptoStream.Close();
        }
        catch (Exception ex)
        {
        }

        // Return Encrypted String          

        return Convert.ToBase64String(bytEncrypted);
    }

    public string DecryptString128Bit(string vstrStringToBeDecrypted, string vstrDecryptionKey = "")
    {
        // Template String Decryption

        // List of Class Variables
        byte[] bytKey = null;
        byte[] bytIV = new byte[] {
            0x79,
            0xF1,
            0xA,
            0x1,
            0x84,
            0x4A,
            0xB,
            0x27,
            0xFF,
            0x5B,
            0x2D,
            0x4E,
            0xE,
            0xD3,
            0x16,
            0x3E
        };
        // Initialization Vector
        RijndaelManaged objRijndaelManaged = new RijndaelManaged();
        MemoryStream objMemoryStream = null;
        CryptoStream objCryptoStream = null;
        byte[] bytBuffer = null;
        int intLength = 0;
        int intRemaining = 0;
        string strReturnString = string.Empty;

        if (vstrDecryptionKey == string.Empty)
            vstrDecryptionKey = ENCRYPT_KEY;

        byte[] inputByteArray = Convert.FromBase64String(vstrStringToBeDecrypted);

        intLength = vstrDecryptionKey.Length;
        if (intLength >= 0x20)
        {
            // Encryption Key is Too Long so Truncate
            vstrDecryptionKey = vstrDecryptionKey.Substring(0, Math.Min(0x20, vstrDecryptionKey.Length));
        }
        else
        {
            // Determine the number of Blanks to Attach to the Encryption Key
            intLength = vstrDecryptionKey.Length;
            intRemaining = 0x20 - intLength;
            vstrDecryptionKey = vstrDecryptionKey + Strings.StrDup(intRemaining, "X");
        }

        bytKey = System.Text.Encoding.Default.GetBytes(vstrDecryptionKey.ToCharArray());

        bytBuffer = new byte[inputByteArray.Length + 1];
        objMemoryStream = new MemoryStream(inputByteArray);

        try
        {
            objCryptoStream = new CryptoStream(objMemoryStream, objRijndaelManaged.CreateDecryptor(bytKey, bytIV), CryptoStreamMode.Read);
            objCryptoStream.Read(bytBuffer, 0, bytBuffer.Length);
            objCryptoStream.FlushFinalBlock();
            objMemoryStream.Close();
            objCryptoStream.Close();
        }
        catch (Exception ex)
        {
        }

        return StripNullCharacters(System.Text.Encoding.Default.GetString(bytBuffer));
    }
    //Function to Strip Null Characters

    public string StripNullCharacters(string vstrStringWithNulls)
    {
        // Strip Null Characters which may have been Padded.

        int intPosition = 0;
        string strReturn = null;

        intPosition = 1;
        strReturn = vstrStringWithNulls;

        while (intPosition > 0)
        {
            intPosition = Strings.InStr(intPosition, vstrStringWithNulls, vbNullChar.ToString());
            if (intPosition > 0)
            {
                strReturn = strReturn.Substring(0, Math.Min(intPosition - 1, strReturn.Length)) + Strings.Right(strReturn, strReturn.Length - intPosition);
            }

            if (intPosition > strReturn.Length)
                break;
        }

        return strReturn;
    }
}
