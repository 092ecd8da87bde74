/*
 * Encrypts UTF-8 text with AES in CBC mode with PKCS7 padding and returns it as Base64, and
 * reverses that. Both methods set up the cipher the same way, so a value encrypted under a key
 * decrypts only under that same key. Data passes as bytes through a CryptoStream into a
 * MemoryStream, and the output is read only after the CryptoStream is closed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;

namespace AESLibrary
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable class identifier.
    /// </summary>
    [ComVisible(true)]
    [Guid("8F09E293-EA38-4047-A7AE-F84EC96E2874")]
    public class AESLibrayClass 
    { 
        public string AES256Encrypt(string strKey, string strValue) 
        { 
            // 1. 암호화 알고리즘 선언  
            RijndaelManaged rm = new RijndaelManaged();  
              
            // 2. 암호화 알고리즘에서 필요한 설정 값  
            rm.KeySize = 256; 
            rm.BlockSize = 128; 
            rm.Mode = CipherMode.CBC; 
            rm.Padding = PaddingMode.PKCS7; 
        
            // The key string's UTF-8 bytes are the key as is, and their count sets the real key
            // size: 32 bytes gives AES-256, 16 gives AES-128, and other lengths throw
            // CryptographicException.
            rm.Key = Encoding.UTF8.GetBytes(strKey); 
            // The decrypt method must use this same 16-byte IV.
            rm.IV = new byte[16]; 
        
            // 3 . 암호화 알고리즘 변환기 선언 
            ICryptoTransform enc = rm.CreateEncryptor(rm.Key, rm.IV); 
        
            byte[] encrypt = null; 
        
            // 4. using문을 이용해 선언한 MemoryStream 객체를 메모리에서 제거 

            using (MemoryStream ms = new MemoryStream()) 
            { 
       
                // 5. CryptoStream으로 암호화 알고리즘과 MemoryStream을 참조 

                using (CryptoStream cs = new CryptoStream(ms, enc, CryptoStreamMode.Write)) 
                { 
                    // 6. 평문을 암호화 후 바이트 배열로 리턴   
                    byte[] toEncrypt = Encoding.UTF8.GetBytes(strValue); 
            
                    cs.Write(toEncrypt, 0, toEncrypt.Length); 
                } 
            
                // The array is read only after the CryptoStream is disposed, because disposing
                // writes the final padded block. For example, 5 plaintext bytes become one 16-byte
                // block, which is 24 Base64 characters.
                encrypt = ms.ToArray(); 
            } 
            
            // 7. 리턴받은 암호화된 바이트 변수를 Base64문자열로 변환   
            return Convert.ToBase64String(encrypt); 
        } 

        public string AES256Decrypt(string strKey, string strValue) 
        { 
       
            RijndaelManaged rm = new RijndaelManaged(); 
        
            rm.KeySize = 256; 
            rm.BlockSize = 128; 
            rm.Mode = CipherMode.CBC; 
            rm.Padding = PaddingMode.PKCS7; 
        
            rm.Key = Encoding.UTF8.GetBytes(strKey); 
            rm.IV = new byte[16]; 
        
            // With no arguments, the Key and IV set above are used.
            ICryptoTransform dec = rm.CreateDecryptor(); 
        
        
            byte[] decrypt = null; 
        
       
            using (MemoryStream ms = new MemoryStream()) 
            { 
                using (CryptoStream cs = new CryptoStream(ms, dec, CryptoStreamMode.Write)) 
                { 
                    // Base64문자열인 암호문을 바이트 배열로 변환 후 복호화를 진행한다.
                    byte[] toDecrypt = Convert.FromBase64String(strValue); 
                    // Invalid Base64 throws FormatException. A wrong key usually fails when the
                    // stream is disposed and the padding is removed.
                    cs.Write(toDecrypt, 0, toDecrypt.Length);  
                } 
            
                decrypt = ms.ToArray(); 
            } 
            
            return Encoding.UTF8.GetString(decrypt); 
        } 

      

    } 
}
