/*
 * The start window, which lists and creates projects stored in the projects folder. The
 * constructor runs the license check, makes sure the folder exists, fills the list with one
 * ProjectItem per subfolder and starts the lobby music. A project can be created from the name and
 * size fields or by dropping an image. Either way, the code picks a free folder name by appending
 * a number, writes a ProjectInfo to project_info.dat, hides this window and opens a MainWindow
 * sized to the project. A single click on an item shows its stored info and remembers the item for
 * the Open button; a double-click opens it directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Texture_Impact
{
    /// <summary>
    /// Логика взаимодействия для TextureHubWindow.xaml
    /// </summary>
    public partial class TextureHubWindow : System.Windows.Window
    {

        /// <summary>
        /// Holds the last item clicked. ShowItemInfo sets it even when that item's info file cannot
        /// be read, and open_Click uses it.
        /// </summary>
        ProjectItem activeItem;

        private System.Windows.Media.MediaPlayer player;

        public TextureHubWindow()
        {
            InitializeComponent();

            // The check runs first so a declined license can stop startup. It may show the License
            // dialog modally.
            CheckOnLS();

            // CreateDirectory does nothing if the folder already exists, so LoadProjectsList can
            // always enumerate it.
            Directory.CreateDirectory("projects/");



            LoadProjectsList();


            player = new System.Windows.Media.MediaPlayer();
            player.Open(new System.Uri("lobby.mp3", UriKind.Relative));
            player.Position = new TimeSpan(0, 0, 0, 0, 1);
            player.Volume = 0.5;
            player.Play();

            // This position is stored so that re-checking the music box resumes from it.
            lastPlayerPos = player.Position;
        }

        /// <summary>
        /// Reads the data file written by the License window. If there is no file, it shows that
        /// dialog and returns without reading anything. If the file holds text that bool.Parse
        /// rejects, including an empty file, the file is deleted and the method calls itself, which
        /// shows the dialog again. A file that parses as False shuts the application down.
        /// </summary>
        void CheckOnLS()
        {
            bool found = false;

            if (!File.Exists("data"))
            {
                License l = new License();
                l.InitializeComponent();
                l.ShowDialog();

                return;
            }
            else
            {
                // десериализация
                using (FileStream fs = new FileStream("data", FileMode.OpenOrCreate))
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            found = bool.Parse(sr.ReadToEnd());
                        }
                    }
                    catch
                    {
                        // The stream is closed before the delete because the file cannot be
                        // deleted while this handle holds it open.
                        fs.Close();
                        File.Delete("data");
                        CheckOnLS();
                    }
                }
            }

            if (found == false)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch. Each subfolder becomes a ProjectItem that opens on
        /// double-click and shows its info on mouse-up.
        /// </summary>
        void LoadProjectsList(object sender = null, RoutedEventArgs e = null)
        {
            string[] projs = Directory.GetDirectories("projects/");

            projects_menu.Items.Clear();

            foreach (string proj in projs)
            {
                ProjectItem pi = new ProjectItem();

                // Removes the nine-character prefix "projects/" from the returned path, so
                // "projects/Wall" becomes "Wall".
                pi.proj_name.Content = proj.Remove(0, 9);
                pi.UpdateImg();
                pi.MouseDoubleClick += pi.OpenProject;

                pi.MouseUp += ShowItemInfo;

                projects_menu.Items.Add(pi);
            }

            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {


            string nameSuffix = "";
            int suffixNumber = 0;

            // Finds a free folder name by trying the plain name, then appending 0, 1, 2 and so on.
            // For example, if Wall and Wall0 exist, the loop checks Wall, then Wall0, and settles
            // on Wall1.
            while (Directory.Exists("projects/" + project_name_tb.Text + nameSuffix))
            {
                nameSuffix = suffixNumber.ToString();

                suffixNumber++;
            }

            int width, height;

            // A non-numeric size aborts silently, before any folder is created.
            if (!int.TryParse(size_x.Text, out width) || !int.TryParse(size_y.Text, out height))
                return;

            // Sizes are clamped to the range 1 to 20000, and the corrected value is written back
            // into the box. For example, 25000 becomes 20000 and -5 becomes 1.
            if (width > 20000)
            {
                size_x.Text = "20000";
                width = 20000;
            }

            if (height > 20000)
            {
                size_y.Text = "20000";
                height = 20000;
            }

            if (width <= 0)
            {
                size_x.Text = "1";
                width = 1;
            }

            if (height <= 0)
            {
                size_y.Text = "1";
                height = 1;
            }

            Directory.CreateDirectory("projects/" + project_name_tb.Text + nameSuffix);

            // создаем объект BinaryFormatter
            BinaryFormatter formatter = new BinaryFormatter();

            // Only width, height and name are set, so workTime and lastWork keep their default
            // values in the new file.
            ProjectInfo info = new ProjectInfo();

            info.width = width;
            info.height = height;

            info.name = project_name_tb.Text + nameSuffix;

            using (FileStream fs = new FileStream("projects/" + project_name_tb.Text + nameSuffix + "/project_info.dat", FileMode.OpenOrCreate))
            {
                formatter.Serialize(fs, info);
            }

            Hide();

            MainWindow mw = new MainWindow();
            mw.Show();
            // The lobby music stops once the editor opens. This window is hidden, not closed.
            player.Stop();
            mw.InitializeComponent();
            mw.currentProjectName = info.name;

            mw.SetProjectSize(info.width, info.height);
            mw.window.Title = "[" + "Texture Impact" + "] [" + info.width.ToString() + " x " + info.height.ToString() + "] " + "Project: " + info.name;
        }

        private void Window_GotFocus(object sender, RoutedEventArgs e)
        {
            

        }

        /// <summary>
        /// Shows the clicked item's stored info by deserializing its project_info.dat through
        /// ProjectFileBinder. If the file is missing, unreadable or holds another type, the panel
        /// is simply cleared.
        /// </summary>
        void ShowItemInfo(object sender, RoutedEventArgs e)
        {
            ProjectInfo info = new ProjectInfo();

            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ProjectFileBinder();

            // activeItem is set before the read, so Open still targets the clicked item even when
            // its info cannot be shown.
            activeItem = sender as ProjectItem;

            try
            {
                using (FileStream fs = new FileStream("projects/" + (sender as ProjectItem).proj_name.Content.ToString() + "/project_info.dat", FileMode.Open))
                {
                    info = (ProjectInfo)bf.Deserialize(fs);

                
                }
            }
            catch
            {
                tb.Text = "";
                return;
            }
            tb.Text = "";

            tb.Text += "Name:" + "\n" + info.name + "\n";
            tb.Text += info.width.ToString() + " x " + info.height.ToString() + "\n";
            tb.Text += "Last opened:" + "\n" + info.lastWork.ToString("f") + "\n";
            // The hh specifier shows only the hours component, 0 to 23, so a work time of 1 day 2
            // hours appears as 02:00:00.
            tb.Text += "Work time:" + "\n" + info.workTime.ToString(@"hh\:mm\:ss");
        }

        private void open_Click(object sender, RoutedEventArgs e)
        {

            if(activeItem != null)
                activeItem.OpenProject();

        }

        /// <summary>
        /// Gets a preset size by splitting the selected item's text on spaces and on the letter x,
        /// then taking pieces 3 and 4 as width and height. Neighbouring separators produce empty
        /// pieces that still count toward those indexes. If either piece is not a number, the
        /// fields stay unchanged.
        /// </summary>
        private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int width, height;

            var strSplit = cb.SelectedItem.ToString().Split(new char[] { ' ', 'x' });

            if (!int.TryParse(strSplit[3], out width) || !int.TryParse(strSplit[4], out height))
                return;

            size_x.Text = width.ToString();
            size_y.Text = height.ToString();
        }

        private void refresh_Copy_Click(object sender, RoutedEventArgs e)
        {
            var _s = size_x.Text;
            size_x.Text = size_y.Text;
            size_y.Text = _s;
        }

        /// <summary>
        /// Creates a project from a dropped image. Only the first dropped file is used, and only if
        /// its extension is exactly .jpg, .png or .bmp; the comparison is case-sensitive, so .PNG
        /// is ignored.
        /// </summary>
        private void projects_menu_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                string ext = System.IO.Path.GetExtension(files[0]);

                if(ext == ".jpg" || ext == ".png" || ext == ".bmp")
                {
                    string nameSuffix = "";
                    int suffixNumber = 0;

                    // Uses the same free-name search as Button_Click, starting from the file name
                    // without its extension.
                    while (Directory.Exists("projects/" + System.IO.Path.GetFileNameWithoutExtension(files[0]) + nameSuffix))
                    {
                        nameSuffix = suffixNumber.ToString();

                        suffixNumber++;
                    }

                    Directory.CreateDirectory("projects/" + System.IO.Path.GetFileNameWithoutExtension(files[0]) + nameSuffix);

                    // создаем объект BinaryFormatter
                    BinaryFormatter formatter = new BinaryFormatter();

                    ProjectInfo info = new ProjectInfo();

                    // The image is opened only to read its dimensions, which become the project
                    // size, and is disposed right away.
                    var br = new System.Drawing.Bitmap(files[0]);

                    info.width = br.Width;
                    info.height = br.Height;
                    br.Dispose();

                    info.name = System.IO.Path.GetFileNameWithoutExtension(files[0]) + nameSuffix;

                    using (FileStream fs = new FileStream("projects/" + System.IO.Path.GetFileNameWithoutExtension(files[0]) + nameSuffix + "/project_info.dat", FileMode.OpenOrCreate))
                    {
                        formatter.Serialize(fs, info);
                    }

                    Hide();

                    MainWindow mw = new MainWindow();
                    mw.Show();
                    player.Stop();
                    mw.InitializeComponent();
                    mw.currentProjectName = info.name;

                    mw.SetProjectSize(info.width, info.height);
                    mw.window.Title = "[" + "Texture Impact" + "] [" + info.width.ToString() + " x " + info.height.ToString() + "] " + "Project: " + info.name;

                    // Once the editor has its size, the dropped file's path is passed to it twice:
                    // first to add it as a picture, then to save it into the project folder.
                    mw.AddPictureToProject(files[0]);

                    mw.SavePictureToProjectFolder(files[0]);

                }
            }
        }

        /// <summary>
        /// Holds the playback position saved when the music is switched off, so switching it back
        /// on resumes instead of restarting.
        /// </summary>
        TimeSpan lastPlayerPos;

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // This guard covers checkbox events raised before the constructor has created the
            // player.
            if (player == null)
                return;

            player.Position = lastPlayerPos;
            player.Play();
            
            
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (player == null)
                return;

            // MediaPlayer.Stop resets the position to the start, so the position has to be saved
            // first.
            lastPlayerPos = player.Position;
            player.Stop();
        }
    }
}
