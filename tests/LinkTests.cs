using System.IO;
using System.Windows.Forms;
using Xunit;

namespace 下载器.Tests
{
    /// <summary>
    /// 测试链接（任务 2），经窗口自己的按钮处理程序与解析服务替身。
    /// </summary>
    public class LinkTests
    {
        private static (Label label, Button generate) TestLink(string shareUrl)
        {
            TestHelper.UseFormsContext();
            var form = new 下载器配置窗口();
            form.Show();
            TestHelper.Find<TextBox>(form, "downloadUrlTextBox").Text = shareUrl;
            Button parse = TestHelper.Find<Button>(form, "parseUrlButton");
            parse.PerformClick();
            Assert.False(parse.Enabled);
            TestHelper.PumpUntil(() => parse.Enabled);
            return (TestHelper.Find<Label>(form, "parseResultLabel"), TestHelper.Find<Button>(form, "generateButton"));
        }

        [Fact]
        public void LinkToServedFileEnablesGenerate()
        {
            File.WriteAllBytes(Path.Combine(TestHelper.ParserFilesDir, "link-test.zip"), new byte[] { 1, 2, 3 });

            var (label, generate) = TestLink("http://share.example/s/link-test.zip");

            Assert.Contains("下载测试通过", label.Text);
            Assert.True(generate.Enabled);
        }

        [Fact]
        public void LinkToMissingFileLeavesGenerateDisabled()
        {
            var (label, generate) = TestLink("http://share.example/s/no-such-file.zip");

            Assert.Equal("无法解析链接，请检查链接是否有效", label.Text);
            Assert.False(generate.Enabled);
        }
    }
}
