/*
 * Exercises a generated downloader end to end. The first three tests generate a folder from a
 * config and open it through Program.CreateMainForm as a launch would. They then click the
 * download button and wait with TestHelper.PumpUntil until the status leaves Downloading. Files to
 * download are written into the parser service's folder and reached through share URLs ending in
 * the same file name. The last test checks that a config.json which is not JSON opens the
 * generator instead.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace 下载器.Tests
{
    /// <summary>
    /// 运行生成的下载器（任务 8）：由 Program 按生成目录的 config.json 选出窗口，经解析服务替身下载。
    /// </summary>
    public class DownloaderTests
    {
        /// <summary>
        /// The config holds one 70×25 PNG and no ExeName. outputDir is returned so the caller can
        /// find the downloaded file beside config.json.
        /// </summary>
        private static 下载窗口 OpenGeneratedDownloader(string shareUrl, string downloadFileName, out string outputDir)
        {
            TestHelper.UseFormsContext();
            string dir = TestHelper.NewTempDir();
            string image = Path.Combine(dir, "banner.png");
            using (var bitmap = new Bitmap(70, 25))
            {
                bitmap.Save(image);
            }
            var config = new DownloaderConfig
            {
                DownloadUrl = shareUrl,
                WindowTitle = "我的游戏",
                DownloadFileName = downloadFileName,
                ImagePaths = { image }
            };
            outputDir = Path.Combine(dir, "我的游戏");
            Assert.True(new DownloaderGenerator(config).GenerateDownloader(outputDir));

            Form form = Program.CreateMainForm(Path.Combine(outputDir, "config.json"));
            // Fails the test if the generated config did not select the download window.
            var window = Assert.IsType<下载窗口>(form);
            window.Show();
            return window;
        }

        private static byte[] ServeFile(string name, int size)
        {
            var bytes = new byte[size];
            // Seeding with the size makes the content repeatable for a given size.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(TestHelper.ParserFilesDir, name), bytes);
            return bytes;
        }

        [Fact]
        public void GeneratedDownloaderShowsTitleAndImageAndDownloadsTheFile()
        {
            byte[] bytes = ServeFile("downloader-test.bin", 3000);
            using (var window = OpenGeneratedDownloader("http://share.example/s/downloader-test.bin", "game.bin", out string outputDir))
            {
                Assert.Equal("我的游戏", window.Text);
                Assert.NotNull(TestHelper.Find<PictureBox>(window, "imagePictureBox").Image);
                Assert.Equal(DownloadStatus.Waiting, window.Status);

                TestHelper.Find<Button>(window, "downloadButton").PerformClick();
                TestHelper.PumpUntil(() => window.Status != DownloadStatus.Downloading);

                Assert.Equal(DownloadStatus.Completed, window.Status);
                // The download is named after DownloadFileName and saved in the generated folder.
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(outputDir, "game.bin")));
            }
        }

        [Fact]
        public void PauseThenResumeGivesTheSameBytes()
        {
            // 8 MiB, i.e. 8,388,608 bytes, leaves time for the pause to land mid-transfer.
            byte[] bytes = ServeFile("pause-test.bin", 8 * 1024 * 1024);
            // 未指定下载文件名时使用直链中的文件名
            using (var window = OpenGeneratedDownloader("http://share.example/s/pause-test.bin", "", out string outputDir))
            {
                Button button = TestHelper.Find<Button>(window, "downloadButton");
                ProgressBar progress = TestHelper.Find<ProgressBar>(window, "downloadProgressBar");
                button.PerformClick();
                // The second click, made once progress is above zero, pauses; the third resumes.
                TestHelper.PumpUntil(() => progress.Value > 0);
                button.PerformClick();
                TestHelper.PumpUntil(() => window.Status != DownloadStatus.Downloading);

                Assert.Equal(DownloadStatus.Paused, window.Status);
                string target = Path.Combine(outputDir, "pause-test.bin");
                // Between 1 and 8,388,607 bytes on disk shows the pause left a partial file.
                Assert.InRange(new FileInfo(target).Length, 1, bytes.Length - 1);

                button.PerformClick();
                TestHelper.PumpUntil(() => window.Status != DownloadStatus.Downloading);

                Assert.Equal(DownloadStatus.Completed, window.Status);
                // Matching every byte shows the resumed download produced the exact file.
                Assert.Equal(bytes, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void UnparseableLinkEndsFailed()
        {
            // No file of this name is served, so the link cannot be resolved.
            using (var window = OpenGeneratedDownloader("http://share.example/s/no-such-file.bin", "game.bin", out _))
            {
                TestHelper.Find<Button>(window, "downloadButton").PerformClick();
                TestHelper.PumpUntil(() => window.Status != DownloadStatus.Downloading);

                Assert.Equal(DownloadStatus.Failed, window.Status);
                // After failure, the same button offers 重试.
                Assert.Equal("重试", TestHelper.Find<Button>(window, "downloadButton").Text);
            }
        }

        [Fact]
        public void UnreadableConfigStartsTheGenerator()
        {
            string configPath = Path.Combine(TestHelper.NewTempDir(), "config.json");
            // JsonDocument.Parse throws on this text, which CreateMainForm catches.
            File.WriteAllText(configPath, "not json");

            using (Form form = Program.CreateMainForm(configPath))
            {
                Assert.IsType<下载器配置窗口>(form);
            }
        }
    }
}
