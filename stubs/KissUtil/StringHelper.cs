// 替身（stand-in）：KissUtil 的 StringHelper.PinYin。真实的拼音表超出它唯一调用方（EndActivity 的性能计数标签）的需要，
// 这里只给出稳定的 ASCII 标签：保留 ASCII 字母和数字，其他字符写成它的十六进制编码。
namespace KissUtil.Helpers
{
    public static class StringHelper
    {
        public static string PinYin(string text)
        {
            return string.Concat(text.Select(c => c < 128 && char.IsLetterOrDigit(c) ? c.ToString() : ((int)c).ToString("x4")));
        }
    }
}
