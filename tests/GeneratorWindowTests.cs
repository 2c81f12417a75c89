using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Xunit;

namespace 下载器.Tests
{
    /// <summary>
    /// 配置窗口的保存与恢复（任务 1、3、4、7）。配置文件在测试宿主旁，测试前后都删除。
    /// </summary>
    public class GeneratorWindowTests : IDisposable
    {
        public GeneratorWindowTests()
        {
            File.Delete(TestHelper.GeneratorConfigPath);
        }

        public void Dispose()
        {
            File.Delete(TestHelper.GeneratorConfigPath);
        }

        [Fact]
        public void SettingsAreSavedEncryptedOnCloseAndRestoredByANewWindow()
        {
            using (var form = new 下载器配置窗口())
            {
                // 首次启动使用默认值
                Assert.Equal("游戏客户端下载器", TestHelper.Find<TextBox>(form, "windowTitleTextBox").Text);
                TestHelper.Find<TextBox>(form, "downloadUrlTextBox").Text = "http://share.example/s/game.zip";
                TestHelper.Find<TextBox>(form, "windowTitleTextBox").Text = "我的游戏";
                TestHelper.Find<TextBox>(form, "exeNameTextBox").Text = "我的下载器";
                TestHelper.Find<TextBox>(form, "downloadFileNameTextBox").Text = "setup";
                form.Show();
                form.Close();
            }

            Assert.True(ConfigEncryptionHelper.IsEncryptedConfig(TestHelper.GeneratorConfigPath));
            // 下载文件名没有后缀时关闭会在 Logs 留下提醒
            string log = File.ReadAllText(Directory.GetFiles(TestHelper.LogDir).OrderBy(f => f).Last());
            Assert.Contains("下载文件名称缺少扩展名", log);

            using (var form = new 下载器配置窗口())
            {
                Assert.Equal("http://share.example/s/game.zip", TestHelper.Find<TextBox>(form, "downloadUrlTextBox").Text);
                Assert.Equal("我的游戏", TestHelper.Find<TextBox>(form, "windowTitleTextBox").Text);
                Assert.Equal("我的下载器", TestHelper.Find<TextBox>(form, "exeNameTextBox").Text);
                Assert.Equal("setup", TestHelper.Find<TextBox>(form, "downloadFileNameTextBox").Text);
                // 恢复的链接未经测试，生成按钮保持禁用
                Assert.False(TestHelper.Find<Button>(form, "generateButton").Enabled);
            }
        }

        [Fact]
        public void PlainJsonConfigLoadsAndMissingImagesAreSkipped()
        {
            string dir = TestHelper.NewTempDir();
            string image = Path.Combine(dir, "a.png");
            File.WriteAllBytes(image, new byte[] { 1 });
            File.WriteAllText(TestHelper.GeneratorConfigPath, JsonSerializer.Serialize(new
            {
                WindowTitle = "明文标题",
                ImagePaths = new[] { image, Path.Combine(dir, "gone.png") },
                FileExtension = ".7z"
            }));

            using (var form = new 下载器配置窗口())
            {
                Assert.Equal("明文标题", TestHelper.Find<TextBox>(form, "windowTitleTextBox").Text);
                Assert.Equal(new object[] { "a.png" }, TestHelper.Find<ListBox>(form, "imageListBox").Items.Cast<object>());
                Assert.Equal("已添加 1 张图片", TestHelper.Find<Label>(form, "imageTipLabel").Text);
                Assert.Equal(".7z", TestHelper.Find<ComboBox>(form, "fileExtensionComboBox").SelectedItem);
            }
        }

        [Fact]
        public void RemovingTheSelectedImageKeepsListAndConfigInStep()
        {
            string dir = TestHelper.NewTempDir();
            string[] images = new[] { "1.png", "2.png", "3.png" }.Select(n => Path.Combine(dir, n)).ToArray();
            foreach (string image in images)
            {
                File.WriteAllBytes(image, new byte[] { 1 });
            }
            File.WriteAllText(TestHelper.GeneratorConfigPath, JsonSerializer.Serialize(new { ImagePaths = images }));

            using (var form = new 下载器配置窗口())
            {
                form.Show();
                ListBox list = TestHelper.Find<ListBox>(form, "imageListBox");
                list.SetSelected(1, true);
                TestHelper.Find<Button>(form, "removeImageButton").PerformClick();

                Assert.Equal(new object[] { "1.png", "3.png" }, list.Items.Cast<object>());
                Assert.Equal("已添加 2 张图片", TestHelper.Find<Label>(form, "imageTipLabel").Text);
                form.Close();
            }

            string json = ConfigEncryptionHelper.DecryptConfig(File.ReadAllText(TestHelper.GeneratorConfigPath));
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                Assert.Equal(new[] { images[0], images[2] }, doc.RootElement.GetProperty("ImagePaths").EnumerateArray().Select(e => e.GetString()));
            }
        }
    }
}
