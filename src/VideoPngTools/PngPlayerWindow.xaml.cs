/*
 * Loops a list of image frames in this window on a dispatcher timer at a given frames-per-second
 * rate. The list can be swapped during playback, and a title-bar close only hides the window
 * unless the public Close ran first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace VideoPngTools
{
    public partial class PngPlayerWindow : Window
    {
        private List<MainWindow.ImageItem> _frames;
        private int _index;
        private bool _reallyClose; // 主窗口调用 Close 时才真正关闭
        private readonly DispatcherTimer _timer;

        public PngPlayerWindow(List<MainWindow.ImageItem> frames, int fps)
        {
            InitializeComponent();
            _frames = frames;
            // For example, an fps of 25 gives an interval of 0.04 seconds.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.0 / fps) };
            _timer.Tick += (s, e) => ShowNextFrame();
            ShowNextFrame();
            _timer.Start();
        }

        // 换成新的帧序列继续循环播放
        public void UpdateFrames(List<MainWindow.ImageItem> frames)
        {
            _frames = frames;
            _index = 0;
        }

        private void ShowNextFrame()
        {
            // Wrapping before the read keeps the index in range after UpdateFrames swaps in a
            // shorter list; with 3 frames, index 3 becomes 0.
            _index %= _frames.Count;
            FrameImage.Source = _frames[_index].Image;
            _index++;
        }

        public new void Close()
        {
            // This is set before base.Close so that OnClosing lets the close go through instead of
            // cancelling it.
            _reallyClose = true;
            _timer.Stop();
            base.Close();
        }

        // 点标题栏关闭只隐藏，播放PNG 可再次显示
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_reallyClose)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }
}
