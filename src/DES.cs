/*
 * Encrypts and decrypts strings with DES in the provider's default CBC mode with PKCS7 padding,
 * producing and consuming Base64 text. The key is the first eight characters of the given key
 * string, left-padded with '0' when shorter. The IV is fixed per instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AutoUpdate2
{
    public class DES
    {
        /// <summary>
        /// 初始化向量
        /// </summary>
        byte[] keyvi;

        public DES()
        {
            this.keyvi = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        }
        /// <summary>
        /// A caller-supplied IV must be eight bytes, because DES rejects any other length when the
        /// transform is created.
        /// </summary>
        public DES(byte[] keyvi)
        {
            this.keyvi = keyvi;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="normalTxt">待加密字符串</param>
        /// <param name="EncryptKey">加密的钥匙</param>
        /// <returns>密文</returns>
        public string DesEncrypt(string normalTxt, string EncryptKey)
        {
            //变为byte
            byte[] byKey = Encoding.UTF8.GetBytes(EncryptKey.PadLeft(8, '0').Substring(0, 8));//取前8位做钥匙
            byte[] byNormal = Encoding.UTF8.GetBytes(normalTxt);
            //不用动
            using (var mStream = new MemoryStream())
            {
                //密钥的迭代算法
                DESCryptoServiceProvider dCryptoServiceProvider = new DESCryptoServiceProvider();
                // Key example: "abc" pads to "00000abc", and a ten-character key keeps its first
                // eight. Non-ASCII characters make the key longer than eight UTF-8 bytes, which
                // DES rejects.
                CryptoStream cStream = new CryptoStream(mStream, dCryptoServiceProvider.CreateEncryptor(byKey, this.keyvi), CryptoStreamMode.Write);
                cStream.Write(byNormal, 0, byNormal.Length);
                // FlushFinalBlock writes the padded last block. Without it, the output would lack
                // its final bytes.
                cStream.FlushFinalBlock();
                //返回字符串
                return Convert.ToBase64String(mStream.ToArray());
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="securityTxt">密文</param>
        /// <returns></returns>
        public string DesDecrypt(string securityTxt, string EncryptKey)
        {
            try
            {
                //从字符串转换到 byte[] 数组
                byte[] security = Convert.FromBase64String(securityTxt);
                //生成钥匙
                byte[] byKey = Encoding.UTF8.GetBytes(EncryptKey.PadLeft(8, '0').Substring(0, 8));//取前8位做钥匙
                //不用动
                using (var mStream = new MemoryStream())
                {
                    DESCryptoServiceProvider dCryptoServiceProvider = new DESCryptoServiceProvider();
                    CryptoStream cStream = new CryptoStream(mStream, dCryptoServiceProvider.CreateDecryptor(byKey, this.keyvi), CryptoStreamMode.Write);
                    cStream.Write(security, 0, security.Length);
                    cStream.FlushFinalBlock();
                    //返回字符串
                    return Encoding.UTF8.GetString(mStream.ToArray());
                }
            }
            catch (Exception)
            {
                // Any failure, such as bad Base64, a wrong key or bad padding, yields an empty
                // string instead of an exception.
                return string.Empty;
            }
        }
    }
}
