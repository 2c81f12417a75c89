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
        private static (Label label, Button generate) TestLink(string shareUrl, string editedDuringTest = null)
        {
            TestHelper.UseFormsContext();
            var form = new 下载器配置窗口();
            form.Show();
            TextBox urlBox = TestHelper.Find<TextBox>(form, "downloadUrlTextBox");
            urlBox.Text = shareUrl;
            Button parse = TestHelper.Find<Button>(form, "parseUrlButton");
            parse.PerformClick();
            Assert.False(parse.Enabled);
            if (editedDuringTest != null)
            {
                urlBox.Text = editedDuringTest;
            }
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

            // 测试通过后改动链接，需重新测试才能生成
            TestHelper.Find<TextBox>(generate.FindForm(), "downloadUrlTextBox").Text = "http://share.example/s/other.zip";
            Assert.False(generate.Enabled);
        }

        [Fact]
        public void LinkEditedDuringTestLeavesGenerateDisabled()
        {
            File.WriteAllBytes(Path.Combine(TestHelper.ParserFilesDir, "link-test.zip"), new byte[] { 1, 2, 3 });

            var (label, generate) = TestLink("http://share.example/s/link-test.zip", "http://share.example/s/other.zip");

            Assert.Contains("下载测试通过", label.Text);
            Assert.False(generate.Enabled);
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
