/*
 * Checks the generator's output and its failure path. A successful run yields the cleaned exe, the
 * copied DLLs and an encrypted config.json whose fields and image copies match the input. A
 * missing image makes generation return false and write a log line naming the output folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace 下载器.Tests
{
    /// <summary>
    /// 生成下载器（任务 6）与失败日志（任务 9）。
    /// </summary>
    public class GeneratorTests
    {
        [Fact]
        public void GenerationWritesProgramImagesAndDownloaderConfig()
        {
            string dir = TestHelper.NewTempDir();
            // 两张同名图片来自不同目录，复制后不能互相覆盖
            Directory.CreateDirectory(Path.Combine(dir, "x"));
            Directory.CreateDirectory(Path.Combine(dir, "y"));
            File.WriteAllBytes(Path.Combine(dir, "x", "pic.png"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(dir, "y", "pic.png"), new byte[] { 2 });
            // The '/' in ExeName is an invalid file-name character, so the program is expected as
            // 我的下载器.exe.
            var config = new DownloaderConfig
            {
                DownloadUrl = "http://share.example/s/game.zip",
                WindowTitle = "我的游戏",
                ExeName = "我的/下载器",
                DownloadFileName = "game.zip",
                ImagePaths = { Path.Combine(dir, "x", "pic.png"), Path.Combine(dir, "y", "pic.png") }
            };
            string outputDir = Path.Combine(dir, "out", "我的游戏");

            Assert.True(new DownloaderGenerator(config).GenerateDownloader(outputDir));

            Assert.True(File.Exists(Path.Combine(outputDir, "我的下载器.exe")));
            Assert.True(File.Exists(Path.Combine(outputDir, "System.Text.Json.dll")));
            // config.json is stored encrypted and must be decrypted before parsing.
            string json = ConfigEncryptionHelper.DecryptConfig(File.ReadAllText(Path.Combine(outputDir, "config.json")));
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                JsonElement root = doc.RootElement;
                Assert.Equal("downloader", root.GetProperty("Version").GetString());
                Assert.Equal("http://share.example/s/game.zip", root.GetProperty("DownloadUrl").GetString());
                Assert.Equal("我的游戏", root.GetProperty("WindowTitle").GetString());
                Assert.Equal("game.zip", root.GetProperty("DownloadFileName").GetString());
                // Each saved path, e.g. images/1.png, is resolved against outputDir and read back.
                byte[][] copied = root.GetProperty("ImagePaths").EnumerateArray()
                    .Select(p => File.ReadAllBytes(Path.Combine(outputDir, p.GetString()))).ToArray();
                // Bytes 1 and 2, in input order, show that neither copy overwrote the other.
                Assert.Equal(new[] { new byte[] { 1 }, new byte[] { 2 } }, copied);
            }
        }

        [Fact]
        public void FailedGenerationReturnsFalseAndLogs()
        {
            string dir = TestHelper.NewTempDir();
            // Copying the nonexistent image throws inside GenerateDownloader, which logs and
            // returns false.
            var config = new DownloaderConfig { ImagePaths = { Path.Combine(dir, "missing.png") } };
            string outputDir = Path.Combine(dir, "out");

            Assert.False(new DownloaderGenerator(config).GenerateDownloader(outputDir));

            // Log files are named yyyy-MM-dd.log, so the last one by name is the newest.
            string log = File.ReadAllText(Directory.GetFiles(TestHelper.LogDir).OrderBy(f => f).Last());
            Assert.Contains("生成下载器失败: " + outputDir, log);
        }
    }
}
