/*
 * Plain holder for a direct URL string and a source string.
 */
namespace 下载器
{
    /// <summary>
    /// 链接解析结果：直链与解析来源（主解析或备用解析）。
    /// </summary>
    public class ParseResult
    {
        public string DirectUrl { get; set; }

        public string Source { get; set; }
    }
}
