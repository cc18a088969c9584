/*
 * License acceptance window. Accept works only when all three boxes are checked: it writes "True"
 * to a file named data in the working directory and closes. Decline shuts the application down.
 */
using System.Windows;
using System.Windows.Controls;

using System.IO;

namespace Texture_Impact
{
    /// <summary>
    /// Логика взаимодействия для License.xaml
    /// </summary>
    public partial class License : System.Windows.Window
    {
        public License()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Creating an Application when none exists makes Application.Current non-null, so
            // Shutdown can always be called.
            if (Application.Current == null)
            {
                Application ram = new Application();
            }

            Application.Current.Shutdown();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (f1.IsChecked == true && f2.IsChecked == true && f3.IsChecked == true)
            {
                // The hub window reads this file back with bool.Parse to decide whether the
                // license was accepted.
                using (FileStream fs = new FileStream("data", FileMode.OpenOrCreate))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(true.ToString());
                }

                Close();
            }
        }
    }
}
