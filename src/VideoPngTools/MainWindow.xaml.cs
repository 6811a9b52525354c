/*
 * Main window of a WPF tool that turns a chosen video into numbered PNG frames with the external
 * ffmpeg program, shows a folder's frames as thumbnails, and lets the user deselect, drag to
 * reorder, delete, renumber and resize them. Nearly every action goes through currentOutputFolder:
 * loading, saving and resizing read or replace it, then call LoadImages to rebuild the list and
 * RefreshPlayerWindow to send the selected frames to a single reused PngPlayerWindow. The list's
 * ItemsSource holds a List<ImageItem>, and its order is the frame order used for playback and
 * renumbering. Long ffmpeg work runs on a thread-pool task and reports progress back through the
 * Dispatcher. The last used folder is kept in a text file and reopened at startup.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoPngTools
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Root under the application directory where each converted video gets its own timestamped
        /// frame folder.
        /// </summary>
        private string basePngFolder;
        /// <summary>
        /// Folder that open, reload, save, resize and the player act on. It is null until a folder
        /// is chosen or restored, and it switches to the resize subfolder after a resize.
        /// </summary>
        private string currentOutputFolder;
        /// <summary>
        /// Text file next to the executable that holds the path of the last loaded folder;
        /// SaveLastFolder writes it and LoadLastFolder reads it.
        /// </summary>
        private string lastFolderRecordPath;
        /// <summary>
        /// Window-relative point of the last left press on the list; PreviewMouseMove compares
        /// against it to decide when a drag starts.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// One listed PNG: its file name inside currentOutputFolder, a thumbnail, and whether it is
        /// kept for playback and renumbering.
        /// </summary>
        public class ImageItem : INotifyPropertyChanged
        {
            public string FileName { get; set; }
            /// <summary>
            /// Left null when LoadImages fails to decode the file.
            /// </summary>
            public BitmapImage Image { get; set; }

            /// <summary>
            /// Every frame starts selected, so a freshly loaded folder plays and keeps all its
            /// files.
            /// </summary>
            private bool _isSelected = true;
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // Raises PropertyChanged only on a real change, so bindings refresh without
                    // redundant notifications.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName) =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The single player window, reused across refreshes; null when none is open.
        /// </summary>
        private PngPlayerWindow _playerWindow;
        private const string AppVersion = "V1.7";

        public MainWindow()
        {
            // Startup errors are reported in a message box instead of escaping the constructor.
            try
            {
                InitializeComponent();
                TxtVersion.Text = $"版本号：{AppVersion}";

                // The pngs root is created up front so BtnSelectVideo_Click can nest per-video
                // folders in it.
                basePngFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pngs");
                if (!Directory.Exists(basePngFolder))
                    Directory.CreateDirectory(basePngFolder);

                lastFolderRecordPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lastfolder.txt");
                // An empty list is set before the startup load so RefreshPlayerWindow, which reads
                // ItemsSource, has a list to work with.
                FolderList.ItemsSource = new List<ImageItem>();
                TryLoadLastFolderOnStartup();
                // Closing the main window also closes the player and clears the reference; any
                // error during that close is swallowed.
                this.Closed += (s, e) =>
                {
                    try
                    {
                        if (_playerWindow != null)
                        {
                            _playerWindow.Close();
                            _playerWindow = null;
                        }
                    }
                    catch { }
                };
            }
            catch (Exception ex)
            {
                ShowError("程序初始化失败", ex);
            }
        }

        // 点击教程跳转
        private void TutorialLink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the address through the shell so the default browser handles it.
            Process.Start(new ProcessStartInfo("https://www.baidu.com") { UseShellExecute = true });
        }

        // 点击联系方式跳转
        private void ContactLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.baidu.com") { UseShellExecute = true });
        }

        /// <summary>
        /// 加载指定文件夹下所有PNG，显示缩略图和是否播放勾选
        /// </summary>
        /// <param name="folderPath"></param>
        private void LoadImages(string folderPath)
        {
            try
            {
                // A missing folder leaves the current list untouched rather than clearing it.
                if (!Directory.Exists(folderPath)) return;
                // Files are ordered by path string, which matches frame order for the zero-padded
                // frame_00001.png style names written by ffmpeg and by renumbering.
                var files = Directory.GetFiles(folderPath, "*.png")
                                  .OrderBy(f => f)
                                  .ToList();
                var list = new List<ImageItem>();
                foreach (var file in files)
                {
                    try
                    {
                        var bmp = new BitmapImage();
                        bmp.BeginInit();
                        // Decoding is scaled to 200-pixel-wide thumbnails. OnLoad reads the whole
                        // file during EndInit so no stream stays open, which lets later delete and
                        // rename steps touch these files. IgnoreImageCache makes a reload pick up
                        // new content stored under the same name. Freeze lets the bitmap be used
                        // across threads.
                        bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bmp.UriSource = new Uri(file);
                        bmp.DecodePixelWidth = 200;
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.EndInit();
                        bmp.Freeze();
                        list.Add(new ImageItem { FileName = Path.GetFileName(file), Image = bmp, IsSelected = true });
                    }
                    catch (Exception)
                    {
                        // 解码失败也列出，以便取消勾选删除
                        list.Add(new ImageItem { FileName = Path.GetFileName(file), IsSelected = true });
                    }
                }
                // The whole list is replaced, so any earlier selection and drag order are
                // discarded.
                FolderList.ItemsSource = list;
            }
            catch (Exception ex)
            {
                ShowError("加载PNG失败", ex);
            }
        }

        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no output folder exists yet. Opening a folder path with shell
            // execute shows it in the file manager.
            if (!string.IsNullOrEmpty(currentOutputFolder) && Directory.Exists(currentOutputFolder))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(currentOutputFolder) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("打开文件夹失败：" + ex.Message);
                }
            }
        }
        private async void BtnSelectVideo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog { Filter = "MP4 文件|*.mp4|所有文件|*.*" };
                if (ofd.ShowDialog() != true) return;

                string videoPath = ofd.FileName;
                TxtVideoPath.Text = videoPath;
                string videoName = Path.GetFileNameWithoutExtension(videoPath);
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                // The new folder is named after the video plus the current time to the second, so
                // conversions started in different seconds get separate folders.
                currentOutputFolder = Path.Combine(basePngFolder, $"{videoName}-{timestamp}");
                Directory.CreateDirectory(currentOutputFolder);

                // 异步分解视频，防止卡死
                await ConvertToPngAsync(videoPath, currentOutputFolder);

                // The folder is recorded only after ffmpeg exits; an exception from the conversion
                // skips recording, loading and enabling the buttons.
                SaveLastFolder(currentOutputFolder); // 保存最后加载的文件夹

                LoadImages(currentOutputFolder);
                // These buttons need a folder to act on, so they are enabled only once one is set.
                BtnOpenFolder.IsEnabled = true;
                BtnPlayPng.IsEnabled = true;
                BtnSaveReplace.IsEnabled = true;
                BtnReload.IsEnabled = true;
                BtnResize.IsEnabled = true;
                RefreshPlayerWindow();
            }
            catch (Exception ex)
            {
                ShowError("选择视频失败", ex);
            }
        }

        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            // 尝试重新加载最后加载的文件夹
            if (string.IsNullOrEmpty(currentOutputFolder) || !Directory.Exists(currentOutputFolder))
            {
                // When the current folder is unset or gone, the recorded folder is used instead;
                // LoadLastFolder has already checked that it exists.
                var lastFolder = LoadLastFolder();
                if (!string.IsNullOrEmpty(lastFolder))
                {
                    currentOutputFolder = lastFolder;
                }
                else
                {
                    MessageBox.Show("没有可加载的历史文件夹！");
                    return;
                }
            }
            LoadImages(currentOutputFolder);
            RefreshPlayerWindow();
            BtnOpenFolder.IsEnabled = true;
            BtnPlayPng.IsEnabled = true;
            BtnSaveReplace.IsEnabled = true;
            BtnResize.IsEnabled = true;
        }

        private void BtnPlayPng_Click(object sender, RoutedEventArgs e)
        {
            RefreshPlayerWindow();
        }
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a thumbnail flips that frame's selection and immediately updates the
            // player's frame set.
            var image = sender as Image;
            if (image != null)
            {
                var item = image.DataContext as ImageItem;
                if (item != null)
                {
                    item.IsSelected = !item.IsSelected; // 切换选中状态
                    RefreshPlayerWindow();
                }
            }
        }

        private void BtnSaveReplace_Click(object sender, RoutedEventArgs e)
        {
            // Requires an existing folder and an item list. The user must confirm, because
            // unselected files are deleted from disk.
            if (string.IsNullOrEmpty(currentOutputFolder) || !Directory.Exists(currentOutputFolder))
                return;

            if (!(FolderList.ItemsSource is List<ImageItem> items))
                return;

            if (MessageBox.Show("确定要删除未选中的 PNG 并重新排序吗？", "确认替换",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            // 删除未选中的文件
            foreach (var item in items.Where(i => !i.IsSelected).ToList())
            {
                // Deletion happens before any renaming, and the first failure stops the whole
                // operation so no renumbering runs on a half-deleted set.
                try { File.Delete(Path.Combine(currentOutputFolder, item.FileName)); }
                catch (Exception ex)
                {
                    ShowError("删除失败，未重新编号", ex);
                    return;
                }
            }

            // 按列表顺序重新编号，先改成临时名，避免与已有文件重名
            var files = items.Where(i => i.IsSelected)
                             .Select(i => Path.Combine(currentOutputFolder, i.FileName))
                             .ToList();
            // Two passes keep the list order. With the list ordered frame_00003.png,
            // frame_00001.png, the first pass gives both a .tmp suffix. The second renames
            // frame_00003.png.tmp to frame_00001.png and frame_00001.png.tmp to frame_00002.png,
            // and neither target name is taken.
            for (int i = 0; i < files.Count; i++)
            {
                File.Move(files[i], files[i] + ".tmp");
                files[i] += ".tmp";
            }
            for (int i = 0; i < files.Count; i++)
            {
                string oldFile = files[i];
                // Five-digit zero padding matches ffmpeg's frame_%05d.png pattern, so the name
                // sort in LoadImages keeps this order.
                string newFile = Path.Combine(currentOutputFolder, $"frame_{i + 1:D5}.png");
                if (oldFile != newFile)
                    File.Move(oldFile, newFile);

            }
            // Reloading reads the renamed files back in name order, which now equals the order the
            // user arranged.
            LoadImages(currentOutputFolder);
            RefreshPlayerWindow();
        }
        private async Task ConvertToPngAsync(string videoPath, string outputFolder)
        {
            // Shows the progress panel, then runs ffmpeg on a thread-pool task and awaits it so
            // the UI thread stays responsive. Exceptions such as ffmpeg not being found reach the
            // awaiting caller after the finally block hides the panel.
            ProgressGrid.Visibility = Visibility.Visible;
            ProgressBar.Value = 0;
            ProgressText.Text = "0%";

            await Task.Run(() =>
            {
                try
                {
                    string ffmpeg = "ffmpeg"; // 假设ffmpeg在PATH中
                    string outputPattern = Path.Combine(outputFolder, "frame_%05d.png");

                    // -vsync 0 passes frames through without duplicating or dropping them,
                    // -progress pipe:1 writes key=value progress lines to standard output, and
                    // -nostats suppresses the periodic status line on stderr.
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = ffmpeg,
                        Arguments = $"-i \"{videoPath}\" -vsync 0 \"{outputPattern}\" -progress pipe:1 -nostats",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    using (Process process = new Process())
                    {
                        process.StartInfo = startInfo;
                        // Runs on a background thread for each stdout line; only out_time_ms lines
                        // update progress.
                        process.OutputDataReceived += (s, e) =>
                        {
                            if (string.IsNullOrEmpty(e.Data)) return;
                            // 解析 FFmpeg 进度
                            if (e.Data.StartsWith("out_time_ms="))
                            {
                                // The value is divided by 1000 and compared with the duration in
                                // milliseconds. For example, out_time_ms=5000000 gives 5000 ms,
                                // which is 50% of a 10-second video, and the result is capped at
                                // 100.
                                if (double.TryParse(e.Data.Split('=')[1], out double outTimeUs))
                                {
                                    // 获取视频时长（单位：秒）
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        try
                                        {
                                            // GetVideoDuration starts ffprobe for each progress
                                            // line inside this UI-thread callback; any failure
                                            // leaves the bar as it was.
                                            TimeSpan totalDuration = GetVideoDuration(videoPath);
                                            double percent = Math.Min(100, (outTimeUs / 1000 / totalDuration.TotalMilliseconds) * 100);
                                            ProgressBar.Value = percent;
                                            ProgressText.Text = $"{percent:F1}%";
                                        }
                                        catch { }
                                    });
                                }
                            }
                        };
                        process.Start();
                        process.BeginOutputReadLine();
                        // Both output streams are read asynchronously so neither pipe fills up and
                        // stalls ffmpeg, and WaitForExit blocks only this worker thread.
                        process.BeginErrorReadLine();
                        process.WaitForExit();
                    }
                }
                finally
                {
                    // Invoke returns to the UI thread, which owns the panel.
                    this.Dispatcher.Invoke(() =>
                    {
                        ProgressGrid.Visibility = Visibility.Collapsed;
                    });
                }
            });
        }

        // 记录鼠标按下的位置
        private void FolderList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is relative to the window, the same reference PreviewMouseMove uses.
            _dragStartPoint = e.GetPosition(null);
        }

        // MouseMove 时启动拖拽
        private void FolderList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(null);
            Vector diff = _dragStartPoint - position;

            // A drag starts only while the left button is held and the pointer has moved at least
            // the system drag distance on either axis, so a plain click still reaches the
            // thumbnail's selection toggle.
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance))
            {
                var listBox = sender as ListBox;
                if (listBox != null)
                {
                    // 拖拽数据
                    var itemContainer = FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                    if (itemContainer == null) return;
                    var item = (ImageItem)listBox.ItemContainerGenerator.ItemFromContainer(itemContainer);
                    if (item == null) return;

                    // 开始拖拽操作
                    DragDrop.DoDragDrop(itemContainer, item, DragDropEffects.Move);
                }
            }
        }

        // Drop 时重新排序
        private void FolderList_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ImageItem))) return;

            var droppedItem = e.Data.GetData(typeof(ImageItem)) as ImageItem;
            var listBox = sender as ListBox;
            // The target is the list item under the drop point; drops on empty space or onto the
            // dragged item itself change nothing.
            var itemContainer = FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (droppedItem == null || itemContainer == null) return;

            var targetItem = listBox.ItemContainerGenerator.ItemFromContainer(itemContainer) as ImageItem;
            if (targetItem == droppedItem) return;

            var items = listBox.ItemsSource as List<ImageItem>;
            int oldIndex = items.IndexOf(droppedItem);
            int newIndex = items.IndexOf(targetItem);

            // Moving down inserts after the target, then removes the old slot, which lies before
            // it. Dragging A onto C in A,B,C,D gives A,B,C,A,D, then B,C,A,D.
            if (oldIndex < newIndex)
            {
                items.Insert(newIndex + 1, droppedItem);
                items.RemoveAt(oldIndex);
            }
            else
            {
                // Moving up inserts before the target, which shifts the original one place right,
                // hence oldIndex + 1. Dragging D onto B in A,B,C,D gives A,D,B,C,D, then A,D,B,C.
                items.Insert(newIndex, droppedItem);
                items.RemoveAt(oldIndex + 1);
            }

            // 刷新ListBox
            listBox.ItemsSource = null;
            listBox.ItemsSource = items;

            RefreshPlayerWindow();
        }

        // 辅助：向上查找父容器
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // Starts with the element itself and climbs the visual tree, returning the first T
            // found, or null past the root.
            while (current != null)
            {
                if (current is T ancestor) return ancestor;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        private async void BtnResize_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(currentOutputFolder) || !Directory.Exists(currentOutputFolder))
                return;

            // 弹窗让用户选择缩放方式
            var dlg = new ResizeDialog { Owner = this };
            if (dlg.ShowDialog() != true) return;

            // The source is captured before currentOutputFolder changes. Resized copies go to a
            // subfolder, and the originals stay in place.
            string sourceFolder = currentOutputFolder;
            // 目标文件夹为当前文件夹下"裁剪后"
            string targetFolder = Path.Combine(currentOutputFolder, "裁剪后");
            if (!Directory.Exists(targetFolder))
                Directory.CreateDirectory(targetFolder);

            try
            {
                // The dialog's choice decides which side is fixed to TargetPixel.
                await ResizeImagesAsync(sourceFolder, targetFolder, dlg.IsByHeight, dlg.TargetPixel);
            }
            catch (Exception ex)
            {
                ShowError("缩放失败", ex);
                return;
            }

            MessageBox.Show("缩放完成！");
            // 之后的保存、重新加载和缩放都作用于缩放后的文件夹
            currentOutputFolder = targetFolder;
            LoadImages(targetFolder); // 缩放后加载目标文件夹
            RefreshPlayerWindow();
        }

        // 非阻塞、带进度的缩放
        private async Task ResizeImagesAsync(string sourceFolder, string targetFolder, bool byHeight, int targetPixel)
        {
            // One ffmpeg process per PNG runs in turn on a worker thread. Only top-level PNGs of
            // the source are read, so files in the target subfolder are not picked up.
            ProgressGrid.Visibility = Visibility.Visible;
            ProgressBar.Value = 0;
            ProgressText.Text = "0%";
            await Task.Run(() =>
            {
                try
                {
                    string ffmpeg = "ffmpeg"; // 若PATH没配好需写绝对路径
                    var files = Directory.GetFiles(sourceFolder, "*.png")
                                         .OrderBy(f => f)
                                         .ToList();
                    int total = files.Count;
                    if (total == 0) return;
                    int completed = 0;

                    foreach (var file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        string outFile = Path.Combine(targetFolder, fileName);
                        // 指定缩放参数
                        string scaleArgs = byHeight
                            ? $"-vf scale=-1:{targetPixel}:flags=lanczos+accurate_rnd+full_chroma_int" // 按高度
                            : $"-vf scale={targetPixel}:-1:flags=lanczos+accurate_rnd+full_chroma_int"; // 按宽度

                        var startInfo = new ProcessStartInfo
                        {
                            FileName = ffmpeg,
                            Arguments = $"-y -i \"{file}\" {scaleArgs} \"{outFile}\"",
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        };

                        using (Process process = Process.Start(startInfo))
                        {
                            // 读走 stderr，防止管道写满后 FFmpeg 阻塞
                            process.BeginErrorReadLine();
                            process.WaitForExit();
                        }
                        completed++;
                        // 更新进度条
                        double percent = (double)completed / total * 100;
                        this.Dispatcher.Invoke(() =>
                        {
                            ProgressBar.Value = percent;
                            ProgressText.Text = $"{percent:F1}%";
                        });

                    }
                }
                finally
                {
                    // Runs even when there are no files or a process fails to start, so the bar
                    // ends at 100% and the panel is hidden.
                    this.Dispatcher.Invoke(() =>
                    {
                        ProgressBar.Value = 100;
                        ProgressText.Text = "100%";
                        ProgressGrid.Visibility = Visibility.Collapsed;
                    });
                }
            });
        }

        /// <summary>
        /// Keeps one player in step with the selection. It closes the player when nothing is
        /// selected and creates it on first use; otherwise it passes the new frames in list order
        /// and brings the window back into view.
        /// </summary>
        private void RefreshPlayerWindow()
        {
            try
            {
                // 1. 取当前选中的帧
                var selectedImages = FolderList.ItemsSource.OfType<ImageItem>()
                                     .Where(i => i.IsSelected)
                                     .ToList();

                // 2. 没有选中就关闭窗口
                if (selectedImages.Count == 0)
                {
                    if (_playerWindow != null)
                    {
                        _playerWindow.Close();
                        _playerWindow = null;
                    }
                    return;
                }

                // 3. 第一次需要创建
                if (_playerWindow == null)
                {
                    _playerWindow = new PngPlayerWindow(selectedImages, 24);
                    _playerWindow.Show();
                    // Owner is set only when the main window is visible, because WPF rejects an
                    // owner that has not been shown yet, as during the startup load in the
                    // constructor.
                    if (this.IsVisible) _playerWindow.Owner = this;
                }
                else
                {
                    // 4. 已经存在 → 刷新而不是重建
                    _playerWindow.UpdateFrames(selectedImages);

                    // 如果被最小化也弹回来
                    if (_playerWindow.WindowState == WindowState.Minimized)
                        _playerWindow.WindowState = WindowState.Normal;

                    // 如果不是可见，补一次（不用再 new）
                    if (!_playerWindow.IsVisible)
                        _playerWindow.Show();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message, ex);
            }
        }
        // 保存最后加载的文件夹路径
        private void SaveLastFolder(string folderPath)
        {
            try
            {
                // Write failures are ignored; the only effect is that startup will not restore
                // this folder.
                File.WriteAllText(lastFolderRecordPath, folderPath);
            }
            catch { }
        }

        // 加载最后加载的文件夹路径
        private string LoadLastFolder()
        {
            try
            {
                if (File.Exists(lastFolderRecordPath))
                {
                    // Trimming drops any trailing whitespace. Null is returned unless the recorded
                    // folder still exists, and also on any read error.
                    var folder = File.ReadAllText(lastFolderRecordPath).Trim();
                    if (Directory.Exists(folder)) return folder;
                }
            }
            catch { }
            return null;
        }



        /// <summary>
        /// Asks ffprobe for the container duration as a bare number of seconds and parses it with
        /// invariant culture, because ffprobe prints a dot as the decimal separator. Output that
        /// does not parse yields TimeSpan.Zero.
        /// </summary>
        private TimeSpan GetVideoDuration(string videoPath)
        {
            string ffprobe = "ffprobe"; // 确保ffprobe在PATH中
            var startInfo = new ProcessStartInfo
            {
                FileName = ffprobe,
                Arguments = $"-v error -show_entries format=duration -of default=noprint_wrappers=1:nokey=1 \"{videoPath}\"",
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };

            using (Process process = Process.Start(startInfo))
            {
                // All output is read before waiting, so a full pipe cannot block ffprobe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (double.TryParse(output.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                {
                    return TimeSpan.FromSeconds(seconds);
                }
            }
            return TimeSpan.Zero;
        }

        private void BtnLoadPngFolder_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "PNG Files|*.png";
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == true)
            {
                var files = ofd.FileNames;
                if (files.Length == 0) return;
                // The folder of the first picked file becomes current, and every PNG in it is
                // listed, not only the picked ones.
                currentOutputFolder = Path.GetDirectoryName(files[0]);
                LoadImages(currentOutputFolder);
                BtnOpenFolder.IsEnabled = true;
                BtnPlayPng.IsEnabled = true;
                BtnSaveReplace.IsEnabled = true;
                BtnReload.IsEnabled = true;
                BtnResize.IsEnabled = true;
                // 保存文件夹路径以便下次自动加载
                SaveLastFolder(currentOutputFolder);
                RefreshPlayerWindow();
            }
        }
        private void ShowError(string title, Exception ex)
        {
            try
            {
                // Shows the message and stack trace; if that fails, it retries with the title
                // alone.
                MessageBox.Show($"{title}\n\n{ex.Message}\n\n{ex.StackTrace}", "程序错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
                MessageBox.Show(title);
            }
        }
        private void TryLoadLastFolderOnStartup()
        {
            // Restores the recorded folder at startup the same way a manual load does: it enables
            // the buttons and opens the player when frames are selected.
            var lastFolder = LoadLastFolder();
            if (!string.IsNullOrEmpty(lastFolder))
            {
                currentOutputFolder = lastFolder;
                LoadImages(currentOutputFolder);
                BtnOpenFolder.IsEnabled = true;
                BtnPlayPng.IsEnabled = true;
                BtnSaveReplace.IsEnabled = true;
                BtnReload.IsEnabled = true;
                BtnResize.IsEnabled = true;
                RefreshPlayerWindow();
            }
        }
    }
}
