/*
 * On load, ends every running Tiger.Client process, then, if Tiger.Client.zip is in the current
 * directory, a worker thread extracts it into a NewVersion folder. The thread copies each
 * extracted file over the same relative path in the current directory, and reports progress to the
 * window through the Dispatcher. It then deletes the zip and the folder, starts Tiger.Client.exe
 * and closes the window. Any error shows a message and closes the window.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Tiger.Client.Update
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string fullDirPath = Directory.GetCurrentDirectory();
            string processName = "Tiger.Client";
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (Process item in processes)
            {
                // Each process is waited for until it exits, so it has ended before its files are
                // overwritten.
                item.Kill();
                item.WaitForExit();
            }

            string zipFullPath = Path.Combine(fullDirPath, processName + ".zip");
            if (File.Exists(zipFullPath))
            {
                // A separate thread keeps the UI thread free to repaint the progress bar; the zip
                // path is passed as the thread argument.
                Thread thread = new Thread(updateApp);
                thread.Start(zipFullPath);
            }
            else
            {
                MessageBox.Show("文件不存在，升级失败！");
                this.Close();
            }
        }

        private void updateApp(object obj)
        {
            try
            {
                string zipFile = obj.ToString();
                string extractPath = Path.Combine(Directory.GetCurrentDirectory(), "NewVersion");
                if (Directory.Exists(extractPath))
                {
                    // An old folder is removed first, because ExtractToDirectory throws if a file
                    // it extracts already exists.
                    Directory.Delete(extractPath, true);
                }
                ZipFile.ExtractToDirectory(zipFile, extractPath);//解压文件包
                string[] files = Directory.GetFiles(extractPath, "*", SearchOption.AllDirectories);

                // Controls may only be touched on the UI thread, so every update goes through
                // Dispatcher.Invoke.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    pbar.Maximum = files.Length;//总长度
                }));

                //直接覆盖文件，防止进程卡死问题
                foreach (var item in files)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        pbar.Value += 1;//赋值长度
                        tbFileName.Text = Path.GetFileName(item);
                    }));
                    // Removes the extract folder path and its separator, so NewVersion\lib\a.dll
                    // becomes lib\a.dll under the current directory.
                    string targetFile = Path.Combine(Directory.GetCurrentDirectory(), item.Substring(extractPath.Length + 1));
                    // File.Copy does not create missing folders.
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    File.Copy(item, targetFile, true);
                    Thread.Sleep(100);
                }

                //移除压缩文件
                File.Delete(zipFile);
                //移除临时文件夹
                DirectoryInfo directory = new DirectoryInfo(extractPath);
                directory.Delete(true);
                //启动主程序
                Process.Start("Tiger.Client.exe");
                // Closing must also run on the UI thread.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.Close();
                }));
            }
            catch (Exception ex)
            {
                //更新出错时提示后关闭
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    MessageBox.Show("升级失败！" + ex.Message);
                    this.Close();
                }));
            }
        }
    }
}
