/*
 * Wraps one shared DES instance that uses the default IV and a fixed key, so version.xml decrypts
 * with the settings it was encrypted with.
 */
namespace AutoUpdate2
{
    public static class Encrypt
    {
        private static DES des = new DES();
        private static string key = "DES_KEY_PLACEHOLDER";

        public static string DesEncrypt(string normalTxt)
        {
            return des.DesEncrypt(normalTxt, key);
        }

        public static string DesDecrypt(string securityTxt)
        {
            return des.DesDecrypt(securityTxt, key);
        }

    }
}
