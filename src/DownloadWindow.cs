/*
 * Runs one download in a window. It resolves the configured share link to a direct link through
 * 下载器配置窗口.ParseUrlWithQaiuService, streams the response into a file in baseDir and shows progress,
 * while a timer cycles the configured images. The download button is driven by Status: SetStatus
 * changes Status, the label colour and the button text together, and DownloadButton_Click reads
 * Status to pick pause, resume or a fresh start. directUrl, targetPath and downloadedBytes persist
 * between runs, so a paused download can continue with an HTTP Range request. FormClosing cancels
 * through the same CancellationTokenSource that the pause click uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace 下载器
{
    /// <summary>
    /// 生成的下载器的窗口：标题与图标取自配置，轮播图片，下载链接所指的文件到下载器所在目录。
    /// </summary>
    public class 下载窗口 : Form
    {
        private System.ComponentModel.IContainer components;
        private DownloaderConfig config;
        private string baseDir;
        /// <summary>
        /// Holds only the files that existed when the window was built; the carousel indexes into
        /// this list.
        /// </summary>
        private List<Image> images = new List<Image>();
        private int imageIndex;
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Set after the first successful parse and reused on resume. It is cleared on failure, so
        /// a retry parses the link again.
        /// </summary>
        private string directUrl;
        private string targetPath;
        /// <summary>
        /// Counts the bytes already written to targetPath; on resume it becomes the start of the
        /// Range request.
        /// </summary>
        private long downloadedBytes;
        private PictureBox imagePictureBox;
        private System.Windows.Forms.Timer carouselTimer;
        private ProgressBar downloadProgressBar;
        private Label statusLabel;
        private Button downloadButton;

        internal DownloadStatus Status { get; private set; }

        /// <summary>
        /// 配置中的图片与图标路径相对于下载器所在目录 baseDir，下载的文件也保存在那里。
        /// </summary>
        public 下载窗口(DownloaderConfig config, string baseDir)
        {
            this.config = config;
            this.baseDir = baseDir;
            InitializeComponent();

            this.Text = config.WindowTitle;
            if (!string.IsNullOrEmpty(config.IconPath) && File.Exists(Path.Combine(baseDir, config.IconPath)))
            {
                this.Icon = new Icon(Path.Combine(baseDir, config.IconPath));
            }
            foreach (string path in config.ImagePaths)
            {
                string fullPath = Path.Combine(baseDir, path);
                if (File.Exists(fullPath))
                {
                    images.Add(Image.FromFile(fullPath));
                }
            }
            if (images.Count > 0)
            {
                imagePictureBox.Image = images[0];
                // The timer starts only when at least one image loaded, so CarouselTimer_Tick
                // never divides by a zero count.
                carouselTimer.Start();
            }
            SetStatus(DownloadStatus.Waiting, "点击“开始下载”下载文件");
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imagePictureBox = new System.Windows.Forms.PictureBox();
            this.carouselTimer = new System.Windows.Forms.Timer(this.components);
            this.downloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();
            this.downloadButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.imagePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // imagePictureBox
            // 
            this.imagePictureBox.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.imagePictureBox.Location = new System.Drawing.Point(10, 10);
            this.imagePictureBox.Name = "imagePictureBox";
            this.imagePictureBox.Size = new System.Drawing.Size(700, 250);
            this.imagePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imagePictureBox.TabIndex = 0;
            this.imagePictureBox.TabStop = false;
            // 
            // carouselTimer
            // 
            this.carouselTimer.Interval = 3000;
            this.carouselTimer.Tick += new System.EventHandler(this.CarouselTimer_Tick);
            // 
            // downloadProgressBar
            // 
            this.downloadProgressBar.Location = new System.Drawing.Point(10, 272);
            this.downloadProgressBar.Name = "downloadProgressBar";
            this.downloadProgressBar.Size = new System.Drawing.Size(580, 25);
            this.downloadProgressBar.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold);
            this.statusLabel.ForeColor = System.Drawing.Color.FromArgb(63, 81, 181);
            this.statusLabel.Location = new System.Drawing.Point(10, 305);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(700, 23);
            this.statusLabel.TabIndex = 2;
            // 
            // downloadButton
            // 
            this.downloadButton.BackColor = Color.FromArgb(63, 81, 181);
            this.downloadButton.FlatStyle = FlatStyle.Flat;
            this.downloadButton.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold);
            this.downloadButton.ForeColor = System.Drawing.Color.White;
            this.downloadButton.Location = new System.Drawing.Point(610, 270);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(100, 30);
            this.downloadButton.TabIndex = 3;
            this.downloadButton.Text = "开始下载";
            this.downloadButton.UseVisualStyleBackColor = false;
            this.downloadButton.Click += new System.EventHandler(this.DownloadButton_Click);
            // 
            // 下载窗口
            // 
            this.ClientSize = new System.Drawing.Size(720, 335);
            this.Controls.Add(this.imagePictureBox);
            this.Controls.Add(this.downloadProgressBar);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.downloadButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "下载窗口";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.DownloadWindow_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.imagePictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// With 3 images, the index runs 1, 2, 0, 1 on successive 3000 ms ticks.
        /// </summary>
        private void CarouselTimer_Tick(object sender, EventArgs e)
        {
            // 依次显示下一张图片
            imageIndex = (imageIndex + 1) % images.Count;
            imagePictureBox.Image = images[imageIndex];
        }

        /// <summary>
        /// 下载中按钮暂停；暂停后继续（续传），等待或失败时从头下载。
        /// </summary>
        private async void DownloadButton_Click(object sender, EventArgs e)
        {
            if (Status == DownloadStatus.Downloading)
            {
                cancellation.Cancel();
                return;
            }
            // Only Paused resumes; Waiting and Failed start over. Completed cannot reach this
            // line, because SetStatus disables the button for it.
            await DownloadAsync(Status == DownloadStatus.Paused);
        }

        private async Task DownloadAsync(bool resume)
        {
            // Each run gets a new source, so the pause click and FormClosing always cancel the
            // current run.
            cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            SetStatus(DownloadStatus.Downloading, "正在解析下载链接...");
            try
            {
                if (directUrl == null)
                {
                    // The link is parsed on the first run and after a failure; a resumed run keeps
                    // directUrl and targetPath. If the parser throws, the general catch below
                    // reports a failure.
                    ParseResult parseResult = await 下载器配置窗口.ParseUrlWithQaiuService(config.DownloadUrl);
                    if (parseResult == null || string.IsNullOrEmpty(parseResult.DirectUrl))
                    {
                        SetStatus(DownloadStatus.Failed, "无法解析下载链接，请点击重试");
                        return;
                    }
                    directUrl = parseResult.DirectUrl;
                    // 没有指定下载文件名时使用直链中的文件名
                    string fileName = string.IsNullOrEmpty(config.DownloadFileName)
                        ? Path.GetFileName(new Uri(directUrl).LocalPath)
                        : config.DownloadFileName;
                    // With no configured name, a direct link whose path ends in /f/game.zip yields
                    // game.zip, because the query string is not part of LocalPath.
                    targetPath = Path.Combine(baseDir, fileName);
                }
                if (!resume)
                {
                    // A fresh start forgets earlier bytes, so the file is recreated below rather
                    // than appended to.
                    downloadedBytes = 0;
                }

                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Get, directUrl))
                {
                    if (downloadedBytes > 0)
                    {
                        // 续传：只请求剩余部分
                        request.Headers.Range = new RangeHeaderValue(downloadedBytes, null);
                    }
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body
                    // streams through the loop below without being buffered first. The token also
                    // cancels the wait for the headers.
                    using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        response.EnsureSuccessStatusCode();
                        if (response.StatusCode != HttpStatusCode.PartialContent)
                        {
                            // 服务器返回完整文件（200），从头开始
                            downloadedBytes = 0;
                        }
                        // On a 206, Content-Length covers only the remaining range, so the total
                        // adds the bytes already saved: 4096 saved plus 6144 remaining gives
                        // 10240. Without Content-Length, a fresh run has a total of 0, and
                        // ShowProgress then shows the byte count only.
                        long totalBytes = downloadedBytes + (response.Content.Headers.ContentLength ?? 0);
                        // The file is appended to only when a resume got a 206. A 200 reset
                        // downloadedBytes above, so FileMode.Create truncates the old partial
                        // file.
                        using (Stream source = await response.Content.ReadAsStreamAsync())
                        using (var target = new FileStream(targetPath, downloadedBytes > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                await target.WriteAsync(buffer, 0, read);
                                downloadedBytes += read;
                                ShowProgress(totalBytes);
                                // The check comes after the write and the count update, so when a
                                // pause lands, downloadedBytes matches the bytes written.
                                token.ThrowIfCancellationRequested();
                            }
                        }
                    }
                }
                // Set directly, because integer progress or an unknown length can leave the bar
                // short of 100.
                downloadProgressBar.Value = 100;
                SetStatus(DownloadStatus.Completed, "下载完成，文件保存在：" + targetPath);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // 关闭窗口时已记为取消，否则是用户暂停
                if (Status != DownloadStatus.Cancelled)
                {
                    // The when filter keeps other cancellations, such as an HttpClient timeout,
                    // out of this branch; they fall through to the general catch as failures. For
                    // example, 2097152 bytes shows as 2048 KB.
                    SetStatus(DownloadStatus.Paused, $"已暂停（已下载 {downloadedBytes / 1024} KB），点击继续");
                }
            }
            catch (Exception ex)
            {
                // 重试时重新解析链接，从头下载
                directUrl = null;
                // Status becomes Failed, so the next click passes resume as false and restarts
                // from byte 0 with a freshly parsed link.
                SetStatus(DownloadStatus.Failed, "下载失败：" + ex.Message + "，请点击重试");
            }
        }

        private void ShowProgress(long totalBytes)
        {
            if (totalBytes > 0)
            {
                // The maths is integer: 5120 of 10240 bytes gives 50, and Min caps any value above
                // 100.
                downloadProgressBar.Value = (int)Math.Min(100, downloadedBytes * 100 / totalBytes);
                statusLabel.Text = $"正在下载：{downloadedBytes / 1024} KB / {totalBytes / 1024} KB";
            }
            else
            {
                statusLabel.Text = $"正在下载：{downloadedBytes / 1024} KB";
            }
        }

        private void SetStatus(DownloadStatus status, string message)
        {
            Status = status;
            statusLabel.Text = message;
            // Red marks Failed and green marks Completed; every other status keeps the default
            // blue.
            statusLabel.ForeColor = status == DownloadStatus.Failed ? Color.Red
                : status == DownloadStatus.Completed ? Color.Green
                : Color.FromArgb(63, 81, 181);
            // Waiting and Cancelled have no case, so the button keeps its previous text.
            switch (status)
            {
                case DownloadStatus.Downloading:
                    downloadButton.Text = "暂停";
                    break;
                case DownloadStatus.Paused:
                    downloadButton.Text = "继续下载";
                    break;
                case DownloadStatus.Failed:
                    downloadButton.Text = "重试";
                    break;
                case DownloadStatus.Completed:
                    downloadButton.Text = "已完成";
                    // Disabling the button ends the cycle; nothing in this class enables it again.
                    downloadButton.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// 下载中关闭窗口时取消下载。
        /// </summary>
        private void DownloadWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            carouselTimer.Stop();
            if (Status == DownloadStatus.Downloading)
            {
                // Status is set to Cancelled before Cancel, so the catch in DownloadAsync sees it
                // and does not overwrite it with Paused.
                SetStatus(DownloadStatus.Cancelled, "下载已取消");
                cancellation.Cancel();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns carouselTimer, so disposing components also releases the timer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
