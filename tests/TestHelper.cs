using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 下载器.Tests
{
    internal static class TestHelper
    {
        // 配置窗口把 config.json 放在可执行文件旁边，测试里即测试宿主旁边
        public static string GeneratorConfigPath =>
            Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "config.json");

        public static string LogDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        // 解析服务替身提供文件的文件夹，由 .ci/run 启动替身时设置
        public static string ParserFilesDir =>
            Environment.GetEnvironmentVariable("PARSER_FILES_DIR") ?? throw new InvalidOperationException("未设置 PARSER_FILES_DIR");

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// 让异步处理程序的后续部分在窗体线程上运行，直到条件成立。
        /// </summary>
        public static void PumpUntil(Func<bool> done, int seconds = 60)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(seconds))
                {
                    throw new TimeoutException("等待超时");
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void UseFormsContext()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "downloader-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
