/*
 * Defines ProjectInfo, the metadata stored in projects/<name>/project_info.dat, and ProjectItem, a
 * list entry for one project folder. The proj_name label is the folder name, and every path the
 * item builds comes from it. UpdateImg shows the folder's project_icon.png if the file exists.
 * OpenProject reads project_info.dat through ProjectFileBinder, sets up a MainWindow with the
 * stored size, name and work time, loads the project and shows it modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.IO;

using System.Runtime.Serialization.Formatters.Binary;

using System.Drawing;
using System.Drawing.Imaging;

namespace Texture_Impact
{
    [Serializable]
    public class ProjectInfo
    {
        public string name;

        public int width;
        public int height;

        public TimeSpan workTime;

        public DateTime lastWork;
    }

    /// <summary>
    /// Логика взаимодействия для ProjectItem.xaml
    /// </summary>
    public partial class ProjectItem : System.Windows.Controls.UserControl
    {
        public ProjectItem()
        {
            InitializeComponent();
        }

        public void UpdateImg()
        {
            if(File.Exists("projects/" + proj_name.Content.ToString() + "/project_icon.png"))
            {
                // The bitmap is disposed as soon as it has been converted, which releases the icon
                // file. The conversion copies the pixels into a separate image first.
                using (Bitmap icon = new Bitmap("projects/" + proj_name.Content.ToString() + "/project_icon.png"))
                    proj_img2.Source = BitmapToImageSource(icon);
            }
        }

        

        public BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad decodes the whole image during EndInit, so the returned BitmapImage stays
                // valid after the MemoryStream is disposed at the end of the using block.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }

        public void OpenProject(object sender = null, MouseButtonEventArgs e = null)
        {
            ProjectInfo info = new ProjectInfo();

            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ProjectFileBinder();
            try
            {
                using (FileStream fs = new FileStream("projects/" + proj_name.Content.ToString() + "/project_info.dat", FileMode.Open))
                {
                    info = (ProjectInfo)bf.Deserialize(fs);
                }
            }
            catch
            {
                // A missing or unreadable info file, or one containing a type the binder rejects,
                // makes the double-click do nothing.
                return;
            }

            MainWindow mw = new MainWindow();
            mw.InitializeComponent();

            mw.workTime = info.workTime;

            mw.currentProjectName = info.name;
            mw.SetProjectSize(info.width, info.height);
            mw.window.Title = "[" + "Texture Impact" + "] [" + info.width.ToString() + " x " + info.height.ToString() + "] " + "Project: " + info.name;

            mw.LoadProject();

            // ShowDialog blocks here until the editor window is closed.
            mw.ShowDialog();
        }
    }

    
}
