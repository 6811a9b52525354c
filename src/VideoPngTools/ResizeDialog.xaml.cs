/*
 * Modal dialog that returns a resize side and a positive pixel size; the caller reads IsByHeight
 * and TargetPixel after ShowDialog returns true.
 */
using System.Windows;

namespace VideoPngTools
{
    public partial class ResizeDialog : Window
    {
        public bool IsByHeight { get; private set; } = true; // true=按高度, false=按宽度
        public int TargetPixel { get; private set; } = 240;

        public ResizeDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Rejects non-numbers, zero and negatives, and keeps the dialog open.
            if (!int.TryParse(TxtPixel.Text, out int px) || px <= 0)
            {
                MessageBox.Show("请输入有效像素值！");
                return;
            }
            IsByHeight = RbHeight.IsChecked == true;
            TargetPixel = px;
            DialogResult = true;
            Close();
        }
    }
}
