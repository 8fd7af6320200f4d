/*
 * Converts script text to and from Base64 strings using DES in its default mode and padding. The
 * key and IV are the ASCII bytes of two fixed constants. Encode writes the text through a
 * CryptoStream into memory and Base64-encodes the bytes. Decode reverses these steps and returns
 * an empty string on any failure.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalmeRo.Models.Api.Script
{
    class ScriptUtil
    {
        private const string KEY_64 = "KEY64_PH";

        private const string IV_64 = "IV_64_PH";     
        
        public static string Encode(string data)
        {
            // DES needs an 8-byte key and an 8-byte IV, so each constant must stay exactly 8 ASCII
            // characters long.
            byte[] byKey = System.Text.Encoding.ASCII.GetBytes(KEY_64);
            byte[] byIV = System.Text.Encoding.ASCII.GetBytes(IV_64);

            DES cryptoProvider = DES.Create();
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(byKey, byIV), CryptoStreamMode.Write);

            // StreamWriter writes the text as UTF-8, and the StreamReader in Decode reads it back
            // as UTF-8.
            StreamWriter sw = new StreamWriter(cst);
            sw.Write(data);
            sw.Flush();
            // FlushFinalBlock writes the last padded block; without it the output would be cut
            // short and fail to decrypt.
            cst.FlushFinalBlock();
            sw.Flush();
            // GetBuffer can be longer than the data written, so only the first ms.Length bytes are
            // encoded.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);

        }

        public static string Decode(string data)
        {
            byte[] byKey = System.Text.Encoding.ASCII.GetBytes(KEY_64);
            byte[] byIV = System.Text.Encoding.ASCII.GetBytes(IV_64);
            try
            {
                // Invalid Base64, a wrong key or bad padding all throw inside this try, and the
                // catch below turns them into an empty string.
                byte[] byEnc = Convert.FromBase64String(data);
              
                DES cryptoProvider = DES.Create();
                MemoryStream ms = new MemoryStream(byEnc);
                CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byKey, byIV), CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cst);
                return sr.ReadToEnd();
            }
            catch(Exception ex) {
                QiLog.error(ex, "Decode Script Error!");
                return string.Empty;
            }
        }
    }
}
