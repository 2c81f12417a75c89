/*
 * Builds and stores the settings for a generated downloader. Text boxes copy their values into the
 * shared config field through TextChanged handlers. LoadConfig fills those boxes from the
 * encrypted config.json, and SaveConfig writes them back after a successful generation and on
 * close. Generation is gated: any edit to the link disables the button, and only
 * ParseUrlButton_Click enables it again, after ParseUrlWithQaiuService resolves a direct link and
 * TestDownloadUrl reaches it. GenerateButton_Click then gives a copy of config to
 * DownloaderGenerator and opens the result in Explorer. ParseUrlWithQaiuService is internal and
 * static, so the download window reuses the same parsing at run time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace 下载器
{
    /// <summary>
    /// Form that collects the link, names and images into a DownloaderConfig, tests the link, and
    /// hands a copy to DownloaderGenerator.
    /// </summary>
    public class 下载器配置窗口 : Form
    {
        /// <summary>
        /// LoadConfig assigns new instances to this field, so every handler reads and writes
        /// through the field instead of keeping its own reference.
        /// </summary>
        private DownloaderConfig config;
        /// <summary>
        /// Set in the constructor before LoadConfig reads it; SaveConfig overwrites the same file.
        /// </summary>
        private string configFilePath;
        private Label parseResultLabel;
        /// <summary>
        /// Set after a test passes, and cleared whenever the link text changes or a test fails.
        /// </summary>
        private string testedDownloadUrl = null;
        private Panel headerPanel;
        private GroupBox urlSettingsPanel;
        private Label downloadUrlLabel;
        private TextBox downloadUrlTextBox;
        private Button parseUrlButton;
        private GroupBox basicSettingsPanel;
        private Label windowTitleLabel;
        private TextBox windowTitleTextBox;
        private Label exeNameLabel;
        private TextBox exeNameTextBox;
        private Label downloadFileNameLabel;
        private TextBox downloadFileNameTextBox;
        private Label fileExtensionLabel;
        private ComboBox fileExtensionComboBox;
        private Panel cloudRecommendPanel;
        private Label recommendLabel;
        private LinkLabel ilanzouLinkLabel;
        private LinkLabel feejiiLinkLabel;
        private LinkLabel lxownLinkLabel;
        private GroupBox imageSettingsPanel;
        private Label imagesLabel;
        private ListBox imageListBox;
        private Button addImageButton;
        private Button removeImageButton;
        private Label imageTipLabel;
        private GroupBox iconSettingsPanel;
        private Label iconPathLabel;
        private TextBox iconPathTextBox;
        private Button browseIconBtn;
        private Button generateButton;
        private Label compressionTipLabel;
        private Label sharePasswordTipLabel;
        private Label headerTitleLabel;

        /// <summary>
        /// config must exist before LoadConfig runs, because setting the text boxes there fires
        /// handlers that write into it.
        /// </summary>
        public 下载器配置窗口()
        {
            InitializeComponent();

            // If config.json holds the JSON literal null, LoadConfig keeps this instance; every
            // other path through LoadConfig assigns its own.
            config = new DownloaderConfig();
            // The settings file lives beside the executable, so saving needs write access to the
            // program folder.
            configFilePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "config.json");

            LoadConfig();

            // The button is disabled even when a saved link is restored; only a passing test in
            // ParseUrlButton_Click enables it.
            generateButton.Enabled = false;
            testedDownloadUrl = null;
        }

        /// <summary>
        /// fileExtensionComboBox and its label sit inside iconSettingsPanel, which is hidden, so
        /// the user never sees the combo box and its selection comes only from the FileExtension
        /// that LoadConfig restores. Each Text value here is assigned before its TextChanged
        /// handler is subscribed, and config is still null while this runs, so no handler fires
        /// during setup.
        /// </summary>
        private void InitializeComponent()
        {
            // 使用ComponentResourceManager加载嵌入资源中的图标
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(下载器配置窗口));
            this.headerPanel = new System.Windows.Forms.Panel();
            this.compressionTipLabel = new System.Windows.Forms.Label();
            this.headerTitleLabel = new System.Windows.Forms.Label();
            this.parseResultLabel = new System.Windows.Forms.Label();
            this.urlSettingsPanel = new System.Windows.Forms.GroupBox();
            this.downloadUrlLabel = new System.Windows.Forms.Label();
            this.downloadUrlTextBox = new System.Windows.Forms.TextBox();
            this.parseUrlButton = new System.Windows.Forms.Button();
            this.cloudRecommendPanel = new System.Windows.Forms.Panel();
            this.sharePasswordTipLabel = new System.Windows.Forms.Label();
            this.recommendLabel = new System.Windows.Forms.Label();
            this.ilanzouLinkLabel = new System.Windows.Forms.LinkLabel();
            this.feejiiLinkLabel = new System.Windows.Forms.LinkLabel();
            this.lxownLinkLabel = new System.Windows.Forms.LinkLabel();
            this.basicSettingsPanel = new System.Windows.Forms.GroupBox();
            this.windowTitleLabel = new System.Windows.Forms.Label();
            this.windowTitleTextBox = new System.Windows.Forms.TextBox();
            this.exeNameLabel = new System.Windows.Forms.Label();
            this.exeNameTextBox = new System.Windows.Forms.TextBox();
            this.downloadFileNameLabel = new System.Windows.Forms.Label();
            this.downloadFileNameTextBox = new System.Windows.Forms.TextBox();
            this.fileExtensionLabel = new System.Windows.Forms.Label();
            this.fileExtensionComboBox = new System.Windows.Forms.ComboBox();
            this.imageSettingsPanel = new System.Windows.Forms.GroupBox();
            this.imagesLabel = new System.Windows.Forms.Label();
            this.imageListBox = new System.Windows.Forms.ListBox();
            this.addImageButton = new System.Windows.Forms.Button();
            this.removeImageButton = new System.Windows.Forms.Button();
            this.imageTipLabel = new System.Windows.Forms.Label();
            this.iconSettingsPanel = new System.Windows.Forms.GroupBox();
            this.iconPathLabel = new System.Windows.Forms.Label();
            this.iconPathTextBox = new System.Windows.Forms.TextBox();
            this.browseIconBtn = new System.Windows.Forms.Button();
            this.generateButton = new System.Windows.Forms.Button();
            this.headerPanel.SuspendLayout();
            this.urlSettingsPanel.SuspendLayout();
            this.cloudRecommendPanel.SuspendLayout();
            this.basicSettingsPanel.SuspendLayout();
            this.imageSettingsPanel.SuspendLayout();
            this.iconSettingsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = Color.FromArgb(63, 81, 181);
            this.headerPanel.Controls.Add(this.compressionTipLabel);
            this.headerPanel.Controls.Add(this.headerTitleLabel);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(527, 33);
            this.headerPanel.TabIndex = 0;
            // 
            // compressionTipLabel
            // 
            this.compressionTipLabel.ForeColor = System.Drawing.Color.Yellow;
            this.compressionTipLabel.Location = new System.Drawing.Point(380, 6);
            this.compressionTipLabel.Name = "compressionTipLabel";
            this.compressionTipLabel.Size = new System.Drawing.Size(144, 23);
            this.compressionTipLabel.TabIndex = 18;
            this.compressionTipLabel.Text = "推荐使用7z进行文件压缩";
            this.compressionTipLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // headerTitleLabel
            // 
            this.headerTitleLabel.AutoSize = true;
            this.headerTitleLabel.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.headerTitleLabel.ForeColor = System.Drawing.Color.White;
            this.headerTitleLabel.Location = new System.Drawing.Point(12, 5);
            this.headerTitleLabel.Name = "headerTitleLabel";
            this.headerTitleLabel.Size = new System.Drawing.Size(122, 22);
            this.headerTitleLabel.TabIndex = 0;
            this.headerTitleLabel.Text = "下载器生成配置";
            // 
            // parseResultLabel
            // 
            this.parseResultLabel.ForeColor = System.Drawing.Color.Green;
            this.parseResultLabel.Location = new System.Drawing.Point(2, 56);
            this.parseResultLabel.Name = "parseResultLabel";
            this.parseResultLabel.Size = new System.Drawing.Size(501, 23);
            this.parseResultLabel.TabIndex = 17;
            this.parseResultLabel.Text = "链接测试结果";
            this.parseResultLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // urlSettingsPanel
            // 
            this.urlSettingsPanel.Controls.Add(this.downloadUrlLabel);
            this.urlSettingsPanel.Controls.Add(this.downloadUrlTextBox);
            this.urlSettingsPanel.Controls.Add(this.parseUrlButton);
            this.urlSettingsPanel.Controls.Add(this.parseResultLabel);
            this.urlSettingsPanel.Controls.Add(this.cloudRecommendPanel);
            this.urlSettingsPanel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold);
            this.urlSettingsPanel.ForeColor = System.Drawing.Color.FromArgb(63, 81, 181);
            this.urlSettingsPanel.Location = new System.Drawing.Point(10, 39);
            this.urlSettingsPanel.Name = "urlSettingsPanel";
            this.urlSettingsPanel.Size = new System.Drawing.Size(505, 125);
            this.urlSettingsPanel.TabIndex = 4;
            this.urlSettingsPanel.TabStop = false;
            this.urlSettingsPanel.Text = "下载链接设置";
            // 
            // downloadUrlLabel
            // 
            this.downloadUrlLabel.Location = new System.Drawing.Point(15, 30);
            this.downloadUrlLabel.Name = "downloadUrlLabel";
            this.downloadUrlLabel.Size = new System.Drawing.Size(80, 20);
            this.downloadUrlLabel.TabIndex = 0;
            this.downloadUrlLabel.Text = "下载链接:";
            // 
            // downloadUrlTextBox
            // 
            this.downloadUrlTextBox.Location = new System.Drawing.Point(100, 28);
            this.downloadUrlTextBox.Name = "downloadUrlTextBox";
            this.downloadUrlTextBox.Size = new System.Drawing.Size(280, 23);
            this.downloadUrlTextBox.TabIndex = 1;
            this.downloadUrlTextBox.TextChanged += new System.EventHandler(this.DownloadUrlTextBox_TextChanged);
            // 
            // parseUrlButton
            // 
            this.parseUrlButton.BackColor = Color.FromArgb(63, 81, 181);
            this.parseUrlButton.FlatStyle = FlatStyle.Flat;
            this.parseUrlButton.ForeColor = System.Drawing.Color.White;
            this.parseUrlButton.Location = new System.Drawing.Point(400, 28);
            this.parseUrlButton.Name = "parseUrlButton";
            this.parseUrlButton.Size = new System.Drawing.Size(85, 25);
            this.parseUrlButton.TabIndex = 16;
            this.parseUrlButton.Text = "测试链接";
            this.parseUrlButton.UseVisualStyleBackColor = false;
            this.parseUrlButton.Click += new System.EventHandler(this.ParseUrlButton_Click);
            // 
            // cloudRecommendPanel
            // 
            this.cloudRecommendPanel.Controls.Add(this.sharePasswordTipLabel);
            this.cloudRecommendPanel.Controls.Add(this.recommendLabel);
            this.cloudRecommendPanel.Controls.Add(this.ilanzouLinkLabel);
            this.cloudRecommendPanel.Controls.Add(this.feejiiLinkLabel);
            this.cloudRecommendPanel.Controls.Add(this.lxownLinkLabel);
            this.cloudRecommendPanel.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.cloudRecommendPanel.Location = new System.Drawing.Point(2, 85);
            this.cloudRecommendPanel.Name = "cloudRecommendPanel";
            this.cloudRecommendPanel.Size = new System.Drawing.Size(501, 40);
            this.cloudRecommendPanel.TabIndex = 28;
            // 
            // sharePasswordTipLabel
            // 
            this.sharePasswordTipLabel.ForeColor = System.Drawing.Color.DarkGoldenrod;
            this.sharePasswordTipLabel.Location = new System.Drawing.Point(323, 9);
            this.sharePasswordTipLabel.Name = "sharePasswordTipLabel";
            this.sharePasswordTipLabel.Size = new System.Drawing.Size(174, 23);
            this.sharePasswordTipLabel.TabIndex = 19;
            this.sharePasswordTipLabel.Text = "不要使用带有分享密码的连接";
            this.sharePasswordTipLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // recommendLabel
            // 
            this.recommendLabel.AutoSize = true;
            this.recommendLabel.Location = new System.Drawing.Point(5, 12);
            this.recommendLabel.Name = "recommendLabel";
            this.recommendLabel.Size = new System.Drawing.Size(59, 17);
            this.recommendLabel.TabIndex = 0;
            this.recommendLabel.Text = "推荐使用:";
            // 
            // ilanzouLinkLabel
            // 
            this.ilanzouLinkLabel.AutoSize = true;
            this.ilanzouLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this.ilanzouLinkLabel.LinkColor = System.Drawing.Color.Green;
            this.ilanzouLinkLabel.Location = new System.Drawing.Point(75, 12);
            this.ilanzouLinkLabel.Name = "ilanzouLinkLabel";
            this.ilanzouLinkLabel.Size = new System.Drawing.Size(80, 17);
            this.ilanzouLinkLabel.TabIndex = 1;
            this.ilanzouLinkLabel.TabStop = true;
            this.ilanzouLinkLabel.Text = "蓝奏云优享版";
            this.ilanzouLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.IlanzouLinkLabel_LinkClicked);
            // 
            // feejiiLinkLabel
            // 
            this.feejiiLinkLabel.AutoSize = true;
            this.feejiiLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this.feejiiLinkLabel.LinkColor = System.Drawing.Color.Green;
            this.feejiiLinkLabel.Location = new System.Drawing.Point(159, 12);
            this.feejiiLinkLabel.Name = "feejiiLinkLabel";
            this.feejiiLinkLabel.Size = new System.Drawing.Size(68, 17);
            this.feejiiLinkLabel.TabIndex = 3;
            this.feejiiLinkLabel.TabStop = true;
            this.feejiiLinkLabel.Text = "小飞机网盘";
            this.feejiiLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.FeejiiLinkLabel_LinkClicked);
            // 
            // lxownLinkLabel
            // 
            this.lxownLinkLabel.AutoSize = true;
            this.lxownLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this.lxownLinkLabel.LinkColor = System.Drawing.Color.Green;
            this.lxownLinkLabel.Location = new System.Drawing.Point(233, 12);
            this.lxownLinkLabel.Name = "lxownLinkLabel";
            this.lxownLinkLabel.Size = new System.Drawing.Size(56, 17);
            this.lxownLinkLabel.TabIndex = 4;
            this.lxownLinkLabel.TabStop = true;
            this.lxownLinkLabel.Text = "灵心云盘";
            this.lxownLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LxownLinkLabel_LinkClicked);
            // 
            // basicSettingsPanel
            // 
            this.basicSettingsPanel.Controls.Add(this.windowTitleLabel);
            this.basicSettingsPanel.Controls.Add(this.windowTitleTextBox);
            this.basicSettingsPanel.Controls.Add(this.exeNameLabel);
            this.basicSettingsPanel.Controls.Add(this.exeNameTextBox);
            this.basicSettingsPanel.Controls.Add(this.downloadFileNameLabel);
            this.basicSettingsPanel.Controls.Add(this.downloadFileNameTextBox);
            this.basicSettingsPanel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold);
            this.basicSettingsPanel.ForeColor = System.Drawing.Color.FromArgb(63, 81, 181);
            this.basicSettingsPanel.Location = new System.Drawing.Point(10, 170);
            this.basicSettingsPanel.Name = "basicSettingsPanel";
            this.basicSettingsPanel.Size = new System.Drawing.Size(505, 93);
            this.basicSettingsPanel.TabIndex = 5;
            this.basicSettingsPanel.TabStop = false;
            this.basicSettingsPanel.Text = "基本配置";
            // 
            // windowTitleLabel
            // 
            this.windowTitleLabel.Location = new System.Drawing.Point(15, 30);
            this.windowTitleLabel.Name = "windowTitleLabel";
            this.windowTitleLabel.Size = new System.Drawing.Size(80, 20);
            this.windowTitleLabel.TabIndex = 2;
            this.windowTitleLabel.Text = "窗体标题:";
            // 
            // windowTitleTextBox
            // 
            this.windowTitleTextBox.Location = new System.Drawing.Point(100, 28);
            this.windowTitleTextBox.Name = "windowTitleTextBox";
            this.windowTitleTextBox.Size = new System.Drawing.Size(150, 23);
            this.windowTitleTextBox.TabIndex = 3;
            this.windowTitleTextBox.Text = "游戏客户端下载器";
            this.windowTitleTextBox.TextChanged += new System.EventHandler(this.WindowTitleTextBox_TextChanged);
            // 
            // exeNameLabel
            // 
            this.exeNameLabel.Location = new System.Drawing.Point(263, 30);
            this.exeNameLabel.Name = "exeNameLabel";
            this.exeNameLabel.Size = new System.Drawing.Size(86, 20);
            this.exeNameLabel.TabIndex = 4;
            this.exeNameLabel.Text = "EXE程序名称:";
            // 
            // exeNameTextBox
            // 
            this.exeNameTextBox.Location = new System.Drawing.Point(355, 27);
            this.exeNameTextBox.Name = "exeNameTextBox";
            this.exeNameTextBox.Size = new System.Drawing.Size(130, 23);
            this.exeNameTextBox.TabIndex = 5;
            this.exeNameTextBox.Text = "游戏下载器";
            this.exeNameTextBox.TextChanged += new System.EventHandler(this.ExeNameTextBox_TextChanged);
            // 
            // downloadFileNameLabel
            // 
            this.downloadFileNameLabel.Location = new System.Drawing.Point(13, 60);
            this.downloadFileNameLabel.Name = "downloadFileNameLabel";
            this.downloadFileNameLabel.Size = new System.Drawing.Size(80, 20);
            this.downloadFileNameLabel.TabIndex = 20;
            this.downloadFileNameLabel.Text = "下载文件名:";
            // 
            // downloadFileNameTextBox
            // 
            this.downloadFileNameTextBox.Location = new System.Drawing.Point(100, 58);
            this.downloadFileNameTextBox.Name = "downloadFileNameTextBox";
            this.downloadFileNameTextBox.Size = new System.Drawing.Size(228, 23);
            this.downloadFileNameTextBox.TabIndex = 21;
            this.downloadFileNameTextBox.TextChanged += new System.EventHandler(this.DownloadFileNameTextBox_TextChanged);
            // 
            // fileExtensionLabel
            // 
            this.fileExtensionLabel.Location = new System.Drawing.Point(14, 59);
            this.fileExtensionLabel.Name = "fileExtensionLabel";
            this.fileExtensionLabel.Size = new System.Drawing.Size(100, 20);
            this.fileExtensionLabel.TabIndex = 24;
            this.fileExtensionLabel.Text = "指定文件后缀:";
            // 
            // fileExtensionComboBox
            // 
            this.fileExtensionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fileExtensionComboBox.FormattingEnabled = true;
            this.fileExtensionComboBox.Location = new System.Drawing.Point(119, 57);
            this.fileExtensionComboBox.Name = "fileExtensionComboBox";
            this.fileExtensionComboBox.Size = new System.Drawing.Size(110, 25);
            this.fileExtensionComboBox.TabIndex = 25;
            // 
            // imageSettingsPanel
            // 
            this.imageSettingsPanel.Controls.Add(this.imagesLabel);
            this.imageSettingsPanel.Controls.Add(this.imageListBox);
            this.imageSettingsPanel.Controls.Add(this.addImageButton);
            this.imageSettingsPanel.Controls.Add(this.removeImageButton);
            this.imageSettingsPanel.Controls.Add(this.imageTipLabel);
            this.imageSettingsPanel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold);
            this.imageSettingsPanel.ForeColor = System.Drawing.Color.FromArgb(63, 81, 181);
            this.imageSettingsPanel.Location = new System.Drawing.Point(10, 269);
            this.imageSettingsPanel.Name = "imageSettingsPanel";
            this.imageSettingsPanel.Size = new System.Drawing.Size(505, 130);
            this.imageSettingsPanel.TabIndex = 6;
            this.imageSettingsPanel.TabStop = false;
            this.imageSettingsPanel.Text = "轮播图片设置";
            // 
            // imagesLabel
            // 
            this.imagesLabel.Location = new System.Drawing.Point(15, 30);
            this.imagesLabel.Name = "imagesLabel";
            this.imagesLabel.Size = new System.Drawing.Size(80, 20);
            this.imagesLabel.TabIndex = 7;
            this.imagesLabel.Text = "轮播图片:";
            // 
            // imageListBox
            // 
            this.imageListBox.ItemHeight = 17;
            this.imageListBox.Location = new System.Drawing.Point(100, 30);
            this.imageListBox.Name = "imageListBox";
            this.imageListBox.Size = new System.Drawing.Size(280, 72);
            this.imageListBox.TabIndex = 8;
            // 
            // addImageButton
            // 
            this.addImageButton.BackColor = Color.FromArgb(76, 175, 80);
            this.addImageButton.FlatStyle = FlatStyle.Flat;
            this.addImageButton.ForeColor = System.Drawing.Color.White;
            this.addImageButton.Location = new System.Drawing.Point(400, 30);
            this.addImageButton.Name = "addImageButton";
            this.addImageButton.Size = new System.Drawing.Size(85, 25);
            this.addImageButton.TabIndex = 9;
            this.addImageButton.Text = "添加图片";
            this.addImageButton.UseVisualStyleBackColor = false;
            this.addImageButton.Click += new System.EventHandler(this.AddImageButton_Click);
            // 
            // removeImageButton
            // 
            this.removeImageButton.BackColor = Color.FromArgb(244, 67, 54);
            this.removeImageButton.FlatStyle = FlatStyle.Flat;
            this.removeImageButton.ForeColor = System.Drawing.Color.White;
            this.removeImageButton.Location = new System.Drawing.Point(400, 65);
            this.removeImageButton.Name = "removeImageButton";
            this.removeImageButton.Size = new System.Drawing.Size(85, 25);
            this.removeImageButton.TabIndex = 10;
            this.removeImageButton.Text = "移除图片";
            this.removeImageButton.UseVisualStyleBackColor = false;
            this.removeImageButton.Click += new System.EventHandler(this.RemoveImageButton_Click);
            // 
            // imageTipLabel
            // 
            this.imageTipLabel.ForeColor = System.Drawing.Color.Gray;
            this.imageTipLabel.Location = new System.Drawing.Point(100, 110);
            this.imageTipLabel.Name = "imageTipLabel";
            this.imageTipLabel.Size = new System.Drawing.Size(280, 18);
            this.imageTipLabel.TabIndex = 15;
            this.imageTipLabel.Text = "推荐图片尺寸：700x250像素";
            // 
            // iconSettingsPanel
            // 
            this.iconSettingsPanel.Controls.Add(this.iconPathLabel);
            this.iconSettingsPanel.Controls.Add(this.iconPathTextBox);
            this.iconSettingsPanel.Controls.Add(this.browseIconBtn);
            this.iconSettingsPanel.Controls.Add(this.fileExtensionComboBox);
            this.iconSettingsPanel.Controls.Add(this.fileExtensionLabel);
            this.iconSettingsPanel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold);
            this.iconSettingsPanel.ForeColor = System.Drawing.Color.FromArgb(63, 81, 181);
            this.iconSettingsPanel.Location = new System.Drawing.Point(10, 531);
            this.iconSettingsPanel.Name = "iconSettingsPanel";
            this.iconSettingsPanel.Size = new System.Drawing.Size(505, 80);
            this.iconSettingsPanel.TabIndex = 7;
            this.iconSettingsPanel.TabStop = false;
            this.iconSettingsPanel.Text = "图标设置"; // 隐藏这个面板
            this.iconSettingsPanel.Visible = false;
            // 
            // iconPathLabel
            // 
            this.iconPathLabel.Location = new System.Drawing.Point(15, 30);
            this.iconPathLabel.Name = "iconPathLabel";
            this.iconPathLabel.Size = new System.Drawing.Size(80, 20);
            this.iconPathLabel.TabIndex = 11;
            this.iconPathLabel.Text = "图标路径:";
            // 
            // iconPathTextBox
            // 
            this.iconPathTextBox.Location = new System.Drawing.Point(100, 28);
            this.iconPathTextBox.Name = "iconPathTextBox";
            this.iconPathTextBox.Size = new System.Drawing.Size(280, 23);
            this.iconPathTextBox.TabIndex = 12;
            this.iconPathTextBox.TextChanged += new System.EventHandler(this.IconPathTextBox_TextChanged);
            // 
            // browseIconBtn
            // 
            this.browseIconBtn.BackColor = Color.FromArgb(63, 81, 181);
            this.browseIconBtn.FlatStyle = FlatStyle.Flat;
            this.browseIconBtn.ForeColor = System.Drawing.Color.White;
            this.browseIconBtn.Location = new System.Drawing.Point(400, 28);
            this.browseIconBtn.Name = "browseIconBtn";
            this.browseIconBtn.Size = new System.Drawing.Size(85, 25);
            this.browseIconBtn.TabIndex = 13;
            this.browseIconBtn.Text = "浏览...";
            this.browseIconBtn.UseVisualStyleBackColor = false;
            this.browseIconBtn.Click += new System.EventHandler(this.BrowseIconBtn_Click);
            // 
            // generateButton
            // 
            this.generateButton.BackColor = Color.FromArgb(63, 81, 181);
            this.generateButton.FlatStyle = FlatStyle.Flat;
            this.generateButton.ForeColor = System.Drawing.Color.White;
            this.generateButton.Location = new System.Drawing.Point(216, 414);
            this.generateButton.Name = "generateButton";
            this.generateButton.Size = new System.Drawing.Size(100, 30);
            this.generateButton.TabIndex = 14;
            this.generateButton.Text = "生成下载器";
            this.generateButton.UseVisualStyleBackColor = false;
            this.generateButton.Click += new System.EventHandler(this.GenerateButton_Click);
            // 
            // 下载器配置窗口
            // 
            this.ClientSize = new System.Drawing.Size(527, 453);
            this.Controls.Add(this.generateButton);
            this.Controls.Add(this.iconSettingsPanel);
            this.Controls.Add(this.imageSettingsPanel);
            this.Controls.Add(this.basicSettingsPanel);
            this.Controls.Add(this.urlSettingsPanel);
            this.Controls.Add(this.headerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            // 从嵌入资源中获取图标
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "下载器配置窗口";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "下载器生成器";
            this.FormClosing += new FormClosingEventHandler(this.GeneratorForm_FormClosing);
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.urlSettingsPanel.ResumeLayout(false);
            this.urlSettingsPanel.PerformLayout();
            this.cloudRecommendPanel.ResumeLayout(false);
            this.cloudRecommendPanel.PerformLayout();
            this.basicSettingsPanel.ResumeLayout(false);
            this.basicSettingsPanel.PerformLayout();
            this.imageSettingsPanel.ResumeLayout(false);
            this.iconSettingsPanel.ResumeLayout(false);
            this.iconSettingsPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs on every keystroke and also when LoadConfig assigns the saved link, so a restored
        /// link starts untested. The raw text is stored untrimmed, while ParseUrlButton_Click trims
        /// it before testing.
        /// </summary>
        private void DownloadUrlTextBox_TextChanged(object sender, EventArgs e)
        {
            config.DownloadUrl = downloadUrlTextBox.Text;
            // 链接已改动，需重新测试才能生成
            testedDownloadUrl = null;
            generateButton.Enabled = false;
        }

        /// <summary>
        /// An empty title is stored as it is. GenerateButton_Click substitutes a default folder
        /// name for it, while the download window shows it unchanged as its caption.
        /// </summary>
        private void WindowTitleTextBox_TextChanged(object sender, EventArgs e)
        {
            config.WindowTitle = windowTitleTextBox.Text;
        }

        private void ExeNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // 更新EXE程序名称
            config.ExeName = exeNameTextBox.Text;
        }

        /// <summary>
        /// An empty name makes the download window take the file name from the direct link.
        /// GenerateButton_Click may append the selected extension, but only to its copy of this
        /// value.
        /// </summary>
        private void DownloadFileNameTextBox_TextChanged(object sender, EventArgs e)
        {
            config.DownloadFileName = downloadFileNameTextBox.Text;
        }

        /// <summary>
        /// The icon box sits on the hidden panel, so in practice only LoadConfig and
        /// BrowseIconBtn_Click change this value through the box's Text.
        /// </summary>
        private void IconPathTextBox_TextChanged(object sender, EventArgs e)
        {
            config.IconPath = iconPathTextBox.Text;
        }

        /// <summary>
        /// Several files can be picked at once. Each is compared case-insensitively with the
        /// existing paths, so "C:\a.PNG" and "c:\A.png" count as one. New paths go into config and
        /// the list box together to keep them index-aligned. The notice appears only when nothing
        /// new was added.
        /// </summary>
        private void AddImageButton_Click(object sender, EventArgs e)
        {
            // The dialog is disposed when the method ends, whether the user confirms or cancels.
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "图片文件|*.jpg;*.jpeg;*.png;*.bmp;*.gif|所有文件|*.*";
                openFileDialog.Multiselect = true;

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // 添加新图片（检查是否已存在）
                    bool anyAdded = false;
                    // config.ImagePaths grows inside this loop, so each path is checked against
                    // earlier picks from the same batch as well as against images already saved.
                    foreach (string filePath in openFileDialog.FileNames)
                    {
                        // 检查是否已存在
                        bool exists = false;
                        foreach (string existingPath in config.ImagePaths)
                        {
                            if (string.Equals(existingPath, filePath, StringComparison.OrdinalIgnoreCase))
                            {
                                exists = true;
                                break;
                            }
                        }

                        if (!exists)
                        {
                            config.ImagePaths.Add(filePath);
                            // Only the file name is shown, so two files with the same name in
                            // different folders appear as identical rows, while their full paths
                            // stay distinct in config.
                            imageListBox.Items.Add(Path.GetFileName(filePath));
                            anyAdded = true;
                        }
                    }

                    // 更新提示文本
                    if (config.ImagePaths.Count > 0)
                    {
                        // The count covers old and new images together: 2 saved plus 3 picked
                        // shows 5.
                        imageTipLabel.Text = $"已添加 {config.ImagePaths.Count} 张图片";
                        imageTipLabel.ForeColor = Color.Green;
                    }
                    else
                    {
                        imageTipLabel.Text = "推荐图片尺寸：700x250像素";
                        imageTipLabel.ForeColor = Color.Gray;
                    }

                    // With two picks of which one is new, anyAdded is true and the notice is not
                    // shown; the duplicate is skipped silently.
                    if (!anyAdded && openFileDialog.FileNames.Length > 0)
                    {
                        MessageBox.Show("选择的图片已存在，未添加重复图片", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        private void RemoveImageButton_Click(object sender, EventArgs e)
        {
            // imageListBox.Items and config.ImagePaths are index-aligned, so removing the same
            // index from both keeps them in step. The loop removes every selected entry one at a
            // time, re-reading SelectedIndex after each removal.
            if (imageListBox.SelectedIndex >= 0)
            {
                while (imageListBox.SelectedIndex >= 0)
                {
                    int selectedIndex = imageListBox.SelectedIndex;
                    config.ImagePaths.RemoveAt(selectedIndex);
                    imageListBox.Items.RemoveAt(selectedIndex);
                }

                // 更新提示文本
                if (config.ImagePaths.Count > 0)
                {
                    // Uses the same two tip texts as AddImageButton_Click and LoadConfig, so the
                    // tip reads the same whichever path changed the list.
                    imageTipLabel.Text = $"已添加 {config.ImagePaths.Count} 张图片";
                    imageTipLabel.ForeColor = Color.Green;
                }
                else
                {
                    imageTipLabel.Text = "推荐图片尺寸：700x250像素";
                    imageTipLabel.ForeColor = Color.Gray;
                }
            }
            else
            {
                // Nothing is removed when no row is selected, and a click on an empty list also
                // lands here.
                MessageBox.Show("请先选择要删除的图片", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void BrowseIconBtn_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "图标文件|*.ico|所有文件|*.*";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Setting Text fires IconPathTextBox_TextChanged, which already stores the
                    // path in config.
                    iconPathTextBox.Text = openFileDialog.FileName;
                    config.IconPath = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Generation works on a copy of config, including a new ImagePaths list, so the extension
        /// adjustment below never reaches the saved settings. Settings are saved only after a
        /// successful generation.
        /// </summary>
        private void GenerateButton_Click(object sender, EventArgs e)
        {
            // 选择生成地点
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "选择生成下载器的目录";

                // Cancelling the folder dialog returns without generating or saving anything.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    // 根据窗体标题确定文件夹名称
                    string folderName = string.IsNullOrWhiteSpace(config.WindowTitle) ? "下载器" : config.WindowTitle;
                    // 清理可能的非法字符
                    foreach (char c in Path.GetInvalidFileNameChars())
                    {
                        // Each invalid character is removed rather than replaced, so the
                        // characters on either side of it join up.
                        folderName = folderName.Replace(c.ToString(), "");
                    }
                    // A title made only of invalid characters, such as "<>", is empty at this
                    // point and falls back to the default folder name; "My:Game?" becomes
                    // "MyGame".
                    if (string.IsNullOrWhiteSpace(folderName))
                    {
                        folderName = "下载器";
                    }

                    // Picking D:\Out with the title "Game|Client" gives D:\Out\GameClient.
                    string outputDir = Path.Combine(folderBrowserDialog.SelectedPath, folderName);

                    // 复制当前配置
                    DownloaderConfig configCopy = new DownloaderConfig
                    {
                        DownloadUrl = config.DownloadUrl,
                        ImagePaths = new List<string>(config.ImagePaths),
                        IconPath = config.IconPath,
                        WindowTitle = config.WindowTitle,
                        ExeName = config.ExeName,
                        DownloadFileName = config.DownloadFileName
                    };

                    // 如果选择了文件后缀，则修改下载文件名
                    if (fileExtensionComboBox.SelectedItem != null && !string.IsNullOrEmpty(fileExtensionComboBox.SelectedItem.ToString()))
                    {
                        // The empty first item of the combo box means no forced extension, and the
                        // check above skips it.
                        string selectedExtension = fileExtensionComboBox.SelectedItem.ToString();
                        // 确保下载文件名包含选择的后缀
                        if (string.IsNullOrEmpty(configCopy.DownloadFileName))
                        {
                            // An empty name is given a base before the extension is appended, for
                            // example "downloaded_file.7z".
                            configCopy.DownloadFileName = "downloaded_file";
                        }
                        // 移除可能已有的后缀
                        if (configCopy.DownloadFileName.EndsWith(selectedExtension))
                        {
                            // EndsWith is case-sensitive. With ".zip" selected, "game.zip" is
                            // trimmed to "game" and becomes "game.zip" again, "game.rar" becomes
                            // "game.rar.zip", and "game.ZIP" becomes "game.ZIP.zip".
                            configCopy.DownloadFileName = configCopy.DownloadFileName.Substring(0, configCopy.DownloadFileName.Length - selectedExtension.Length);
                        }
                        // 添加新后缀
                        configCopy.DownloadFileName += selectedExtension;
                    }
                    // 生成下载器
                    DownloaderGenerator generator = new DownloaderGenerator(configCopy);
                    // The copy leaves FileExtension at its default, because the selected extension
                    // has already been folded into its DownloadFileName. Only the bool that
                    // GenerateDownloader returns decides between the success path and the error
                    // path.
                    bool success = generator.GenerateDownloader(outputDir);

                    if (success)
                    {
                        // 保存配置
                        SaveConfig();

                        // The message box is modal, so the user dismisses it before Explorer is
                        // launched.
                        MessageBox.Show($"下载器生成成功！\n保存路径：{outputDir}", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        // Any exception while locating or opening the result is shown as a warning
                        // with the folder path. By this point generation and saving have both
                        // succeeded.
                        try
                        {
                            // 获取完整路径，确保文件存在
                            string exeFileName = string.IsNullOrEmpty(config.ExeName) ? "下载器" : config.ExeName;
                            // 清理可能导致路径问题的字符
                            foreach (char c in Path.GetInvalidFileNameChars())
                            {
                                // The exe name is cleaned the same way as the folder name. If it
                                // differs from the file actually written, File.Exists below fails
                                // and only the folder is opened.
                                exeFileName = exeFileName.Replace(c.ToString(), "");
                            }
                            // A name made only of invalid characters is empty after cleaning and
                            // falls back to the default, just as the folder name does.
                            if (string.IsNullOrWhiteSpace(exeFileName))
                            {
                                exeFileName = "下载器";
                            }

                            // 扩展名校验：下载文件名必须包含后缀（含点）
                            string rawDownloadName = downloadFileNameTextBox.Text ?? "";
                            // This reads the raw text box: "setup" has no extension and fails,
                            // while "setup.zip" passes. Returning here happens after generation
                            // and saving, so it only skips opening Explorer.
                            string ext = Path.GetExtension(rawDownloadName.Trim());
                            // "archive.tar.gz" gives ".gz" and passes. With ".zip" forced in the
                            // hidden combo box and "setup" typed, the generated name is setup.zip,
                            // yet this check still fails, because it reads only the typed text.
                            if (string.IsNullOrEmpty(ext) || ext == ".")
                            {
                                Logger.Warn("配置页校验失败：下载文件名称未正确设置扩展名，已阻止生成。请在配置页面填写包含后缀的名称，例如 '文件名.zip'");
                                return;
                            }

                            // With the default exe name, this points to the named .exe directly
                            // inside outputDir, for example D:\Out\GameClient.
                            string filePath = Path.Combine(outputDir, exeFileName + ".exe");

                            // 等待一小段时间确保文件系统已经完成写入
                            System.Threading.Thread.Sleep(500);

                            // 检查文件是否真正存在
                            if (File.Exists(filePath))
                            {
                                // 使用ProcessStartInfo方式直接选中文件
                                ProcessStartInfo psi = new ProcessStartInfo
                                {
                                    FileName = "explorer.exe",
                                    Arguments = $"/select,\"{filePath}\"",
                                    UseShellExecute = true
                                };
                                // The path is quoted inside /select so that spaces in folder or
                                // file names do not split the argument.
                                System.Diagnostics.Process.Start(psi);
                            }
                            else
                            {
                                // 如果文件不存在，打开目录
                                if (Directory.Exists(outputDir))
                                {
                                    // The path is quoted so that a folder path with spaces stays
                                    // one argument.
                                    ProcessStartInfo psi = new ProcessStartInfo
                                    {
                                        FileName = "explorer.exe",
                                        Arguments = $"\"{outputDir}\"",
                                        UseShellExecute = true
                                    };
                                    System.Diagnostics.Process.Start(psi);
                                }
                                else
                                {
                                    // 如果目录也不存在，创建目录并打开
                                    Directory.CreateDirectory(outputDir);
                                    // The directory is created only so that Explorer has something
                                    // to open.
                                    ProcessStartInfo psi = new ProcessStartInfo
                                    {
                                        FileName = "explorer.exe",
                                        Arguments = $"\"{outputDir}\"",
                                        UseShellExecute = true
                                    };
                                    System.Diagnostics.Process.Start(psi);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // 如果文件定位失败，显示手动指引
                            MessageBox.Show($"无法自动跳转到文件位置: {ex.Message}\n路径: {outputDir}\n\n请手动前往该路径查看生成的文件。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    else
                    {
                        // 构建日志文件路径
                        string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                        // The log folder is mentioned only when it exists under the application
                        // base directory.
                        string errorMessage = "下载器生成失败！";

                        // 如果日志目录存在，提示日志位置
                        if (Directory.Exists(logDir))
                        {
                            // logDir is under the application's base directory, not under
                            // outputDir, so the hint points to the generator's own logs.
                            errorMessage += $"\n\n详细日志已保存到: {logDir}\n请查看最新的日志文件以获取更多信息。";
                        }

                        MessageBox.Show(errorMessage, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The extension warning never cancels closing. Settings are saved on every close,
        /// including after a failed generation.
        /// </summary>
        private void GeneratorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 轻量提醒：若输入了下载文件名但未包含后缀，给出日志提醒（不阻断关闭）
            try
            {
                // The same extension check as in GenerateButton_Click, applied to the raw text
                // box.
                string raw = downloadFileNameTextBox.Text ?? "";
                string ext = Path.GetExtension(raw.Trim());
                if (string.IsNullOrEmpty(ext) || ext == ".")
                {
                    // This only logs; the empty catch below keeps an error here from stopping the
                    // save that follows.
                    Logger.Warn("保存配置时提醒：下载文件名称缺少扩展名。建议填写如 '.zip/.rar/.7z/.exe/.msi' 等有效后缀。");
                }
            }
            catch { }
            // 关闭窗口时保存配置
            SaveConfig();
        }

        /// <summary>
        /// FileExtension is read from the combo box at save time. The JSON is written indented,
        /// encrypted, and stored in config.json beside the executable. Any failure goes only to
        /// Console output and is not shown to the user. Version, GeneratorVersion and Timestamp are
        /// written, but LoadConfig does not read them.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                // 保存选择的文件后缀
                if (fileExtensionComboBox.SelectedItem != null)
                {
                    // The value is read from the combo box rather than from config.FileExtension,
                    // so the saved value is whatever InitializeFileExtensionComboBox selected. A
                    // value that is not in the list was reset to index 0 there, and is saved as
                    // "".
                    config.FileExtension = fileExtensionComboBox.SelectedItem.ToString();
                }
                else
                {
                    config.FileExtension = "";
                }

                // 将配置转换为JSON格式
                var configToSave = new
                {
                    DownloadUrl = config.DownloadUrl,
                    ImagePaths = config.ImagePaths,
                    IconPath = config.IconPath,
                    WindowTitle = config.WindowTitle,
                    ExeName = config.ExeName,
                    DownloadFileName = config.DownloadFileName,
                    FileExtension = config.FileExtension,
                    // 添加版本和日期信息
                    Version = "generator",
                    GeneratorVersion = "1.0",
                    Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                // The property names here are the keys LoadConfig looks up, so renaming one stops
                // that setting from being restored.
                string json = JsonSerializer.Serialize(configToSave, new JsonSerializerOptions { WriteIndented = true });
                // 使用加密帮助类加密配置内容
                string encryptedJson = ConfigEncryptionHelper.EncryptConfig(json);
                // 保存加密后的配置到文件
                File.WriteAllText(configFilePath, encryptedJson);
            }
            catch (Exception ex)
            {
                Console.WriteLine("保存配置失败: " + ex.Message);
            }
        }

        private void LoadConfig()
        {
            try
            {
                // A missing file takes the else branch below and starts from defaults.
                if (File.Exists(configFilePath))
                {
                    // The raw text read here is what gets decrypted; IsEncryptedConfig reads the
                    // file again by path to decide whether it needs to be.
                    string encryptedJson = File.ReadAllText(configFilePath);
                    string json = encryptedJson;
                    // 检查是否为加密配置并解密
                    if (ConfigEncryptionHelper.IsEncryptedConfig(configFilePath))
                    {
                        // If decryption fails on corrupted content, the outer catch resets
                        // everything to defaults.
                        json = ConfigEncryptionHelper.DecryptConfig(encryptedJson);
                    }
                    // Deserializing into Dictionary<string, object> leaves every value as a
                    // JsonElement. ToString gives the string content for string values, and
                    // ImagePaths has to be matched as a JsonElement array below.
                    var loadedConfig = JsonSerializer.Deserialize<Dictionary<string, object>>(json);

                    // JsonSerializer returns null only for the JSON literal null; in that case
                    // nothing is restored and the constructor's config stays.
                    if (loadedConfig != null)
                    {
                        // config is replaced before the text boxes are set because each Text
                        // assignment fires its TextChanged handler, and those handlers write into
                        // this fresh object.
                        config = new DownloaderConfig();

                        // Keys are matched case-sensitively, so a key spelled with different case
                        // is treated as missing, and the DownloaderConfig default for that field
                        // is kept.
                        if (loadedConfig.ContainsKey("DownloadUrl"))
                        {
                            config.DownloadUrl = loadedConfig["DownloadUrl"].ToString();
                            // Assigning Text fires the TextChanged handler, which writes the same
                            // value back into config, clears testedDownloadUrl and disables the
                            // generate button.
                            downloadUrlTextBox.Text = config.DownloadUrl ?? "";
                        }

                        if (loadedConfig.ContainsKey("WindowTitle"))
                        {
                            config.WindowTitle = loadedConfig["WindowTitle"].ToString();
                            // The WindowTitle and ExeName boxes are set even when their key is
                            // missing, so each box matches the default held in the fresh config.
                            windowTitleTextBox.Text = config.WindowTitle ?? "游戏客户端下载器";
                        }
                        else
                        {
                            // 如果没有保存的WindowTitle，使用默认值
                            windowTitleTextBox.Text = "游戏客户端下载器";
                        }

                        if (loadedConfig.ContainsKey("ExeName"))
                        {
                            config.ExeName = loadedConfig["ExeName"].ToString();
                            exeNameTextBox.Text = config.ExeName ?? "游戏下载器";
                        }
                        else
                        {
                            // 如果没有保存的ExeName，使用默认值
                            exeNameTextBox.Text = "游戏下载器";
                        }

                        if (loadedConfig.ContainsKey("IconPath"))
                        {
                            config.IconPath = loadedConfig["IconPath"].ToString();
                            // Only the hidden icon box shows this value, but it is still saved and
                            // passed to generation.
                            iconPathTextBox.Text = config.IconPath ?? "";
                        }

                        if (loadedConfig.ContainsKey("DownloadFileName"))
                        {
                            config.DownloadFileName = loadedConfig["DownloadFileName"].ToString();
                            downloadFileNameTextBox.Text = config.DownloadFileName ?? "";
                        }

                        // 加载文件后缀
                        if (loadedConfig.ContainsKey("FileExtension"))
                        {
                            // No control is set here; the combo box is filled at the end of
                            // LoadConfig and selects its item from this value.
                            config.FileExtension = loadedConfig["FileExtension"].ToString();
                        }

                        // 加载图片路径
                        List<string> validImagePaths = new List<string>();
                        // Cleared before the restored images are added; the block after the try
                        // clears the list and rebuilds it again from config.
                        imageListBox.Items.Clear();
                        if (loadedConfig.ContainsKey("ImagePaths"))
                        {
                            var imagePaths = loadedConfig["ImagePaths"];

                            // Values come back as JsonElement, so an ImagePaths that is not an
                            // array, such as a string, is ignored and leaves the list empty.
                            if (imagePaths is JsonElement element)
                            {
                                if (element.ValueKind == JsonValueKind.Array)
                                {
                                    foreach (JsonElement path in element.EnumerateArray())
                                    {
                                        // A non-string entry makes GetString throw, which drops to
                                        // the outer catch and resets everything to defaults. A
                                        // JSON null gives a null path, which File.Exists rejects.
                                        // Paths whose files are gone are skipped without notice,
                                        // so the list saved next time is shorter.
                                        string filePath = path.GetString();
                                        // File.Exists resolves a relative path against the current
                                        // directory, not the executable's folder.
                                        if (File.Exists(filePath))
                                        {
                                            validImagePaths.Add(filePath);
                                            // Rows are added in the same order as validImagePaths,
                                            // which keeps the list box index-aligned with config.
                                            imageListBox.Items.Add(Path.GetFileName(filePath));
                                        }
                                    }
                                }
                            }
                        }

                        // 设置配置的图片路径
                        config.ImagePaths = validImagePaths;

                        // 更新提示文本
                        if (config.ImagePaths.Count > 0)
                        {
                            imageTipLabel.Text = $"已添加 {config.ImagePaths.Count} 张图片";
                            imageTipLabel.ForeColor = Color.Green;
                        }
                        else
                        {
                            imageTipLabel.Text = "推荐图片尺寸：700x250像素";
                            imageTipLabel.ForeColor = Color.Gray;
                        }
                    }
                }
                else
                {
                    // 新创建的配置，使用默认值
                    config = new DownloaderConfig();
                    // These are the same defaults as the initial text in InitializeComponent.
                    windowTitleTextBox.Text = "游戏客户端下载器";
                    exeNameTextBox.Text = "游戏下载器";
                }
            }
            catch (Exception ex)
            {
                // A failure in reading, decrypting or parsing ends here, and config starts over
                // from defaults.
                Console.WriteLine("加载配置失败: " + ex.Message);
                // 发生错误时使用默认值
                config = new DownloaderConfig();
                windowTitleTextBox.Text = "游戏客户端下载器";
                exeNameTextBox.Text = "游戏下载器";
            }

            // 更新图片列表显示
            imageListBox.Items.Clear();
            // The list is rebuilt from config on every path through LoadConfig, including the
            // default and error branches, where the list ends up empty.
            foreach (string path in config.ImagePaths)
            {
                imageListBox.Items.Add(Path.GetFileName(path));
            }
            // 更新提示文本
            if (config.ImagePaths.Count > 0)
            {
                imageTipLabel.Text = $"已添加 {config.ImagePaths.Count} 张图片";
                imageTipLabel.ForeColor = Color.Green;
            }
            else
            {
                imageTipLabel.Text = "推荐图片尺寸：700x250像素";
                imageTipLabel.ForeColor = Color.Gray;
            }

            // 初始化文件后缀下拉框
            InitializeFileExtensionComboBox();
        }
        /// <summary>
        /// Index 0 is the empty string, meaning no forced extension. The saved value is matched
        /// exactly, case included, and anything not listed, such as ".tar", selects index 0.
        /// </summary>
        private void InitializeFileExtensionComboBox()
        {
            // 添加常用的文件后缀选项
            fileExtensionComboBox.Items.Clear();
            // The items are rebuilt on every call, so calling the method again does not duplicate
            // them.
            fileExtensionComboBox.Items.Add("");
            fileExtensionComboBox.Items.Add(".zip");
            fileExtensionComboBox.Items.Add(".rar");
            fileExtensionComboBox.Items.Add(".7z");
            fileExtensionComboBox.Items.Add(".exe");
            fileExtensionComboBox.Items.Add(".msi");
            fileExtensionComboBox.Items.Add(".pdf");
            fileExtensionComboBox.Items.Add(".docx");
            fileExtensionComboBox.Items.Add(".xlsx");

            // 设置当前选中的后缀
            if (!string.IsNullOrEmpty(config.FileExtension))
            {
                // 查找匹配的后缀并设置为选中状态
                bool found = false;
                foreach (var item in fileExtensionComboBox.Items)
                {
                    if (item.ToString() == config.FileExtension)
                    {
                        fileExtensionComboBox.SelectedItem = item;
                        found = true;
                        break;
                    }
                }
                // 如果没有找到匹配的后缀，默认选择空选项
                if (!found)
                {
                    // A saved ".ZIP" or ".tar" ends here, and the next SaveConfig then stores "".
                    fileExtensionComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                // 默认选择空选项
                fileExtensionComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Checks no image dimensions. It only refreshes the tip with the image count, using the
        /// same texts as elsewhere.
        /// </summary>
        private void ValidateImageSizes()
        {
            // 简化版的图片尺寸验证，只更新显示的提示信息
            if (config.ImagePaths.Count > 0)
            {
                imageTipLabel.Text = $"已添加 {config.ImagePaths.Count} 张图片";
                imageTipLabel.ForeColor = Color.Green;
            }
            else
            {
                imageTipLabel.Text = "推荐图片尺寸：700x250像素";
                imageTipLabel.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// This is async void because it is an event handler. The button stays disabled until
        /// finally, so clicks cannot start overlapping runs. Only a link that both parses and
        /// passes TestDownloadUrl sets testedDownloadUrl and enables generateButton; every other
        /// outcome clears both.
        /// </summary>
        private async void ParseUrlButton_Click(object sender, EventArgs e)
        {
            // Spaces around the link are dropped for testing. The trimmed value is also what the
            // later check compares against the box, so a change that only adds spaces still counts
            // as unchanged.
            string shareUrl = downloadUrlTextBox.Text.Trim();

            if (string.IsNullOrEmpty(shareUrl))
            {
                MessageBox.Show("请输入要解析的分享链接", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            parseUrlButton.Enabled = false;
            parseResultLabel.Text = "正在解析链接...";
            parseResultLabel.ForeColor = System.Drawing.Color.Orange;

            try
            {
                // 使用第三方API解析
                ParseResult parseResult = await ParseUrlWithQaiuService(shareUrl);

                if (parseResult != null && !string.IsNullOrEmpty(parseResult.DirectUrl))
                {
                    parseResultLabel.Text = $"链接解析成功({parseResult.Source})！正在测试下载...";
                    parseResultLabel.ForeColor = System.Drawing.Color.Orange;

                    // 测试下载
                    if (await TestDownloadUrl(parseResult.DirectUrl))
                    {
                        parseResultLabel.Text = $"链接解析成功({parseResult.Source})！下载测试通过，可以生成下载器";
                        parseResultLabel.ForeColor = System.Drawing.Color.Green;
                        // Stored only after a passing test; the next line still keeps the button
                        // off if the box changed during the awaits.
                        testedDownloadUrl = parseResult.DirectUrl;
                        // 测试期间链接被改动时，仍需重新测试
                        generateButton.Enabled = downloadUrlTextBox.Text.Trim() == shareUrl;
                    }
                    else
                    {
                        parseResultLabel.Text = $"链接解析成功({parseResult.Source})，但下载测试失败！链接无法下载";
                        parseResultLabel.ForeColor = System.Drawing.Color.Red;
                        testedDownloadUrl = null;
                        generateButton.Enabled = false;
                    }
                }
                else
                {
                    // 两个方案都失败
                    parseResultLabel.Text = "无法解析链接，请检查链接是否有效";
                    parseResultLabel.ForeColor = System.Drawing.Color.Red;
                    testedDownloadUrl = null;
                    generateButton.Enabled = false;
                }
            }
            catch (Exception)
            {
                // The message drops the exception text, so every unexpected error looks the same
                // to the user.
                parseResultLabel.Text = "解析失败";
                parseResultLabel.ForeColor = System.Drawing.Color.Red;
                testedDownloadUrl = null;
                generateButton.Enabled = false;
            }
            finally
            {
                parseUrlButton.Enabled = true;
            }
        }

        private async Task<bool> TestDownloadUrl(string url)
        {
            try
            {
                // Each call creates its own client and disposes it when the using block ends.
                using (var client = new System.Net.Http.HttpClient())
                {
                    // The timeout applies to each request. A timeout, DNS failure or refused
                    // connection throws and ends up as false.
                    client.Timeout = TimeSpan.FromSeconds(10);

                    // 尝试HEAD请求
                    var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Head, url);
                    // HEAD asks for the headers without the body. A 2xx here is accepted without
                    // the GET fallback, and a 404 or 403 gives false.
                    var response = await client.SendAsync(request);

                    // Only 405 and 501 trigger the fallback, and any other HEAD status is judged
                    // as it is. The GET asks for bytes 0–1023, so at most 1024 bytes are
                    // requested. A 206 Partial Content reply counts as success because
                    // IsSuccessStatusCode covers 200–299.
                    if (response.StatusCode == System.Net.HttpStatusCode.MethodNotAllowed ||
                        response.StatusCode == System.Net.HttpStatusCode.NotImplemented)
                    {
                        // 服务器不支持HEAD请求，尝试GET请求测试
                        var getRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
                        getRequest.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(0, 1023);
                        response = await client.SendAsync(getRequest);
                    }

                    // HttpClient follows redirects by default, so this is the status of the final
                    // response after any redirect from the direct link.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the primary parser first, then the backup. Each has its own try, so a failure in
        /// the first (bad status, a body that is not JSON, or "success" that is not a boolean)
        /// still lets the second run. Both expect {"success": true, "data": {"directLink": "..."}}.
        /// Returns null when neither yields a non-empty link.
        /// </summary>
        internal static async Task<ParseResult> ParseUrlWithQaiuService(string shareUrl)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    // One client serves both requests with 30 s each, so the worst case is about
                    // 60 s before null comes back.
                    client.Timeout = TimeSpan.FromSeconds(30);

                    // 尝试主解析
                    string primaryApiUrl = $"https://lz.qaiu.top/json/parser?url={Uri.EscapeDataString(shareUrl)}";
                    try
                    {
                        // The share link is escaped with EscapeDataString so its own ? and &
                        // cannot split this query; for example "a&b" becomes "a%26b".
                        var primaryResponse = await client.GetAsync(primaryApiUrl);
                        // A non-2xx status skips straight to the backup parser without reading the
                        // body.
                        if (primaryResponse.IsSuccessStatusCode)
                        {
                            var primaryJsonResponse = await primaryResponse.Content.ReadAsStringAsync();
                            using (JsonDocument primaryDoc = JsonDocument.Parse(primaryJsonResponse))
                            {
                                var primaryRoot = primaryDoc.RootElement;
                                // If the root or data is not an object, such as an array,
                                // TryGetProperty throws and the catch below moves on to the
                                // backup. A success of false ends the chain without an error.
                                if (primaryRoot.TryGetProperty("success", out var primarySuccess) &&
                                    primarySuccess.GetBoolean() &&
                                    primaryRoot.TryGetProperty("data", out var primaryData) &&
                                    primaryData.TryGetProperty("directLink", out var primaryDirectLink))
                                {
                                    // GetString returns null for a JSON null and throws for
                                    // numbers or objects. A null or empty link falls through to
                                    // the backup parser.
                                    string directUrl = primaryDirectLink.GetString();
                                    if (!string.IsNullOrEmpty(directUrl))
                                    {
                                        // 主解析成功
                                        return new ParseResult { DirectUrl = directUrl, Source = "主解析" };
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // 主解析失败，继续尝试备用解析
                    }

                    // 尝试备用解析
                    string backupApiUrl = $"http://parser-backup.example:6401/json/parser?url={Uri.EscapeDataString(shareUrl)}";
                    try
                    {
                        // Reuses the same client and the same 30 s timeout, with the share link
                        // escaped the same way as for the primary parser.
                        var backupResponse = await client.GetAsync(backupApiUrl);
                        if (backupResponse.IsSuccessStatusCode)
                        {
                            var backupJsonResponse = await backupResponse.Content.ReadAsStringAsync();
                            using (JsonDocument backupDoc = JsonDocument.Parse(backupJsonResponse))
                            {
                                var backupRoot = backupDoc.RootElement;
                                // The same response shape and the same checks as for the primary
                                // parser.
                                if (backupRoot.TryGetProperty("success", out var backupSuccess) &&
                                    backupSuccess.GetBoolean() &&
                                    backupRoot.TryGetProperty("data", out var backupData) &&
                                    backupData.TryGetProperty("directLink", out var backupDirectLink))
                                {
                                    string directUrl = backupDirectLink.GetString();
                                    if (!string.IsNullOrEmpty(directUrl))
                                    {
                                        // 备用解析成功
                                        return new ParseResult { DirectUrl = directUrl, Source = "备用解析" };
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // 备用解析也失败
                    }
                }
            }
            catch (Exception)
            {
                // Only errors outside the two inner tries reach here. They surface as a generic
                // exception, which ParseUrlButton_Click shows as "解析失败".
                throw new Exception("解析失败");
            }

            // Reached when both parsers fail without an outer error. Callers treat null and an
            // empty DirectUrl alike, as a link that cannot be parsed.
            return null;
        }

        /// <summary>
        /// UseShellExecute must be true on .NET 8 for a URL to open in the default browser, because
        /// it defaults to false there. Without a registered handler, Process.Start throws
        /// Win32Exception.
        /// </summary>
        private void IlanzouLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The link is marked visited before launching, so its colour changes even if the
                // browser then fails to start.
                ilanzouLinkLabel.LinkVisited = true;
                // 使用 ProcessStartInfo 以确保网址在浏览器中打开
                var psi = new ProcessStartInfo
                {
                    FileName = "https://www.ilanzou.com/",
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception win32Ex)
            {
                MessageBox.Show("浏览器启动失败: " + win32Ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("未知错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as IlanzouLinkLabel_LinkClicked, with a different site address.
        /// </summary>
        private void FeejiiLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                feejiiLinkLabel.LinkVisited = true;
                var psi = new ProcessStartInfo
                {
                    FileName = "https://www.feejii.com/",
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception win32Ex)
            {
                MessageBox.Show("浏览器启动失败: " + win32Ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("未知错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as IlanzouLinkLabel_LinkClicked, with a different site address.
        /// </summary>
        private void LxownLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                lxownLinkLabel.LinkVisited = true;
                var psi = new ProcessStartInfo
                {
                    FileName = "https://pan.lxown.com/",
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception win32Ex)
            {
                MessageBox.Show("浏览器启动失败: " + win32Ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("未知错误: " + ex.Message);
            }
        }
    }
}
