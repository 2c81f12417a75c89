using System.Collections.Generic;

namespace 下载器
{
    /// <summary>
    /// 下载器配置：生成器窗口收集，生成的下载器读取。文本项的默认值与窗口文本框的初始文本一致，
    /// 未改动的文本框不触发 TextChanged，这样保存的配置里也不会出现 null。
    /// </summary>
    public class DownloaderConfig
    {
        // 网盘分享链接
        public string DownloadUrl { get; set; } = "";

        // 轮播图片路径
        public List<string> ImagePaths { get; set; } = new List<string>();

        // 图标路径
        public string IconPath { get; set; } = "";

        // 窗体标题
        public string WindowTitle { get; set; } = "游戏客户端下载器";

        // EXE程序名称
        public string ExeName { get; set; } = "游戏下载器";

        // 下载文件名
        public string DownloadFileName { get; set; } = "";

        // 指定文件后缀
        public string FileExtension { get; set; } = "";
    }
}
