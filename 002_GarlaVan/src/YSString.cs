/*
 * Random strings, made by LordaLor.GenerateRandomString.
 */
namespace GarlaVan
{
    public class YSString
    {
        /// <summary>
        /// 随机串：len 个字母或数字（如 multipart 的 boundary 后缀）
        /// </summary>
        public static string getRandomStr(int len)
        {
            return new LordaLor().GenerateRandomString(len, LordaLor.RandomStringMode.Mix);
        }
    }
}
