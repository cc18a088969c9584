/*
 * Tints an image file by blending each pixel toward a chosen color, using fact as the weight, and
 * shows the result. LoadImg always reloads the file from fn, so pressing apply, changing the
 * slider or picking a color recomputes the tint from the untouched original instead of tinting an
 * already tinted bitmap. The confirm button hands the tinted bitmap, its path and this window to
 * the MainWindow at index 1 of the application's open windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;

using MessageBox = System.Windows.MessageBox;
using System.Windows.Media.Effects;

namespace Texture_Impact
{
  /// <summary>
  /// Логика взаимодействия для ColorTInt.xaml
  /// </summary>
  public partial class ColorTInt : System.Windows.Window
  {
        private System.Windows.Media.Color selectedColor = Colors.Red;
        private Bitmap bmp;
        private float fact = 1;

        public int item_index = 0;

        public string fn;

        bool zw = false;

        public ColorTInt()
        {
            InitializeComponent();
        }

        public void LoadImg(string _fn = "")
        {
            // A call with no argument re-tints the file already stored in fn, so an earlier call
            // must have set fn.
            if (_fn != "")
                fn = _fn;

            // The previous tinted bitmap is disposed before it is replaced, which releases its
            // GDI+ resources.
            bmp?.Dispose();
            bmp = new System.Drawing.Bitmap(fn);

            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                {
                    System.Drawing.Color cc = bmp.GetPixel(x, y);

                    // Each channel is a weighted mean of the original value and the chosen color,
                    // with weight fact on the color. For example, with fact 1, an original 100 and
                    // a chosen 255 give (100+255)/2 = 177. With fact 0 the pixel is unchanged.
                    // Alpha is always kept.
                    int R = (int)((cc.R + selectedColor.R * fact) / (1 + fact));
                    int G = (int)((cc.G + selectedColor.G * fact) / (1 + fact));
                    int B = (int)((cc.B + selectedColor.B * fact) / (1 + fact));

                    cc = System.Drawing.Color.FromArgb(cc.A, R, G, B);

                    bmp.SetPixel(x, y, cc);
                }

            img.Source = MainWindow.BitmapToImageSource(bmp);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            (System.Windows.Application.Current.Windows[1] as MainWindow).replace(bmp, fn, this);

            if(zw)
            {
                System.Windows.Media.MediaPlayer Player_ = new System.Windows.Media.MediaPlayer();
                Player_.Open(new System.Uri("za_warudo.mp3", UriKind.Relative));
                Player_.Position = new TimeSpan(0, 0, 0, 0, 1);
                Player_.Volume = 0.15;
                Player_.Play();
            }
        }

        

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog();

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var _color = dlg.Color;

                // The dialog's alpha is replaced with 255, and the image is re-tinted straight
                // away with the new color.
                this.selectedColor = System.Windows.Media.Color.FromArgb(255, _color.R, _color.G, _color.B);
                LoadImg();
                
            }
              
        }

        private void op_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is divided by 100, so 50 gives a weight of 0.5. The new weight
            // takes effect only on the next LoadImg.
            fact = (float)(op.Value / 100);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            LoadImg();
        }
    }
}
