/*
 * Turns a DownloaderConfig into a self-contained downloader folder. It copies the running assembly
 * under a cleaned exe name, with its optional .config file and every DLL beside it. It copies the
 * images and icon under fixed names and writes an encrypted config.json marked with Version
 * "downloader". Program reads that marker at launch to open the download window instead of the
 * generator. Any exception is logged and reported as false, and files already copied stay in the
 * output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace 下载器
{
    /// <summary>
    /// 把本程序、图片和 Version 为 "downloader" 的加密配置写入输出目录，组成一个下载器。
    /// </summary>
    public class DownloaderGenerator
    {
        private readonly DownloaderConfig config;

        public DownloaderGenerator(DownloaderConfig config)
        {
            this.config = config;
        }

        public bool GenerateDownloader(string outputDir)
        {
            try
            {
                Directory.CreateDirectory(outputDir);

                // EXE名称按配置窗口的规则清理，使其能找到生成的文件
                string exeFileName = string.IsNullOrEmpty(config.ExeName) ? "下载器" : config.ExeName;
                // Example: "我的/下载器" loses the '/' and becomes "我的下载器", so the program is written
                // as 我的下载器.exe. A name made only of invalid characters ends up empty and falls
                // back to 下载器 below.
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    exeFileName = exeFileName.Replace(c.ToString(), "");
                }
                if (string.IsNullOrWhiteSpace(exeFileName))
                {
                    exeFileName = "下载器";
                }

                // 复制程序本身、其配置文件和依赖的DLL
                string assemblyPath = typeof(DownloaderGenerator).Assembly.Location;
                string assemblyDir = Path.GetDirectoryName(assemblyPath);
                // This overwrites any earlier output. The copy is renamed, but the saved ExeName
                // below keeps the uncleaned value.
                File.Copy(assemblyPath, Path.Combine(outputDir, exeFileName + ".exe"), true);
                if (File.Exists(assemblyPath + ".config"))
                {
                    File.Copy(assemblyPath + ".config", Path.Combine(outputDir, exeFileName + ".exe.config"), true);
                }
                // Only the top level of the program folder is searched, so DLLs in subfolders are
                // not copied.
                foreach (string dll in Directory.GetFiles(assemblyDir, "*.dll"))
                {
                    File.Copy(dll, Path.Combine(outputDir, Path.GetFileName(dll)), true);
                }

                // 复制轮播图片，按序号命名以免同名文件相互覆盖
                var relativeImagePaths = new List<string>();
                if (config.ImagePaths.Count > 0)
                {
                    Directory.CreateDirectory(Path.Combine(outputDir, "images"));
                }
                for (int i = 0; i < config.ImagePaths.Count; i++)
                {
                    // The first image becomes images/1.png and the second images/2.png, keeping
                    // only the source extension, so two pic.png files from different folders do
                    // not collide.
                    string relativePath = Path.Combine("images", (i + 1) + Path.GetExtension(config.ImagePaths[i]));
                    File.Copy(config.ImagePaths[i], Path.Combine(outputDir, relativePath), true);
                    relativeImagePaths.Add(relativePath);
                }

                // 复制图标
                string relativeIconPath = "";
                if (!string.IsNullOrEmpty(config.IconPath))
                {
                    relativeIconPath = "icon" + Path.GetExtension(config.IconPath);
                    File.Copy(config.IconPath, Path.Combine(outputDir, relativeIconPath), true);
                }

                // 写入下载器配置
                var configToSave = new
                {
                    DownloadUrl = config.DownloadUrl,
                    ImagePaths = relativeImagePaths,
                    IconPath = relativeIconPath,
                    WindowTitle = config.WindowTitle,
                    ExeName = config.ExeName,
                    DownloadFileName = config.DownloadFileName,
                    FileExtension = config.FileExtension,
                    Version = "downloader",
                    GeneratorVersion = "1.0",
                    Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                // ImagePaths and IconPath are saved relative to outputDir, the folder that holds
                // config.json. IconPath stays empty when no icon was set.
                string json = JsonSerializer.Serialize(configToSave, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(Path.Combine(outputDir, "config.json"), ConfigEncryptionHelper.EncryptConfig(json));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("生成下载器失败: " + outputDir, ex);
                return false;
            }
        }
    }
}
