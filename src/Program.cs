/*
 * Picks the startup window from the config.json beside the executable. A readable config whose
 * Version is the string "downloader" opens the download window. Every other case, including a
 * missing or unreadable file, opens the generator window.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;

namespace 下载器
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。exe 旁的 config.json 写明 Version 为 "downloader" 时运行下载窗口，
        /// 否则运行生成器配置窗口。
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string configFilePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "config.json");
            Application.Run(CreateMainForm(configFilePath));
        }

        /// <summary>
        /// 按配置文件选择主窗口；没有文件、Version 不是 "downloader" 或无法读取时都回到生成器。
        /// </summary>
        internal static Form CreateMainForm(string configFilePath)
        {
            try
            {
                if (File.Exists(configFilePath))
                {
                    string json = File.ReadAllText(configFilePath);
                    // The helper is asked about the file path; when it does not report encryption,
                    // the text is parsed as plain JSON.
                    if (ConfigEncryptionHelper.IsEncryptedConfig(configFilePath))
                    {
                        json = ConfigEncryptionHelper.DecryptConfig(json);
                    }
                    using (JsonDocument doc = JsonDocument.Parse(json))
                    {
                        // Version must be a JSON string equal to "downloader"; a number, a
                        // different string or no Version falls through to the generator.
                        if (doc.RootElement.TryGetProperty("Version", out var version) &&
                            version.ValueKind == JsonValueKind.String &&
                            version.GetString() == "downloader")
                        {
                            // This is deserialized inside the using block because the root element
                            // is unusable once the document is disposed.
                            DownloaderConfig config = JsonSerializer.Deserialize<DownloaderConfig>(doc.RootElement);
                            return new 下载窗口(config, Path.GetDirectoryName(configFilePath));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Bad JSON, a failed decryption and a failed deserialize all end here, logged with
                // only the exception message.
                Logger.Warn("读取配置失败，启动生成器: " + ex.Message);
            }
            return new 下载器配置窗口();
        }
    }
}
