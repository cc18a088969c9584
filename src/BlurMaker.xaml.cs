/*
 * Lets the user preview a blur on an image and then confirm or cancel it. One BlurBitmapEffect is
 * attached to the preview image, and the slider and radio buttons change its radius and kernel in
 * place, so the preview updates at once. The caller supplies the picture with SetImage, and
 * success is set to true only by the OK button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Win32;

namespace Texture_Impact
{
    /// <summary>
    /// Логика взаимодействия для BlurMaker.xaml
    /// </summary>
    public partial class BlurMaker : System.Windows.Window
    {
        public double blur = 0;

        /// <summary>
        /// This is the same object the constructor assigns to the preview image, so every change to
        /// Radius or KernelType shows immediately.
        /// </summary>
        public BlurBitmapEffect eff = new BlurBitmapEffect();
        public bool success = false;

        public BlurMaker()
        {
            InitializeComponent();
            this.image.BitmapEffect = this.eff;
            this.eff.KernelType = KernelType.Gaussian;
        }

        public void SetImage(System.Windows.Media.ImageSource src)
        {
            this.image.Source = src;
        }

        private void rad_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eff.Radius = rad.Value;
        }

        private void cancel_b_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.Hide();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            eff.KernelType = KernelType.Gaussian;
        }

        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            this.eff.KernelType = KernelType.Box;
        }

        private void ok_b_Click(object sender, RoutedEventArgs e)
        {
            // This flag is set before closing, so it is the only trace of whether the window was
            // confirmed or cancelled.
            this.success = true;
            this.Close();
            this.Hide();
        }
    }
}
