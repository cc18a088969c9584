/*
 * Drives a layered image editor window, where pictures, clipboard images, solid fills, noise and
 * text labels become layers. Each layer is held both as an element in img_grid and as a MenuItem
 * in layers_menu. The images list holds layers bottom first while layers_menu lists them top
 * first, so the layer at list index i sits at menu index len - i. edit_index names the selected
 * layer, and most handlers act on it: sliders, buttons and mouse drags change its scale, opacity,
 * position, rotation, font or color. Projects live under projects/<name>/, where layer files are
 * copied and layers.tip and project_info.dat are written with BinaryFormatter; export renders
 * img_grid to PNG or JPEG.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using TextBox = System.Windows.Controls.TextBox;
using Panel = System.Windows.Controls.Panel;
using Path = System.IO.Path;
using DataFormats = System.Windows.DataFormats;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace Texture_Impact
{
    [Serializable]

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Window position of the previous mouse event. Drag handlers take the difference to it and
        /// then store the new point, so each move uses only the step since the last event.
        /// </summary>
        private Point lastMousePoint;
        /// <summary>
        /// True between a left press on a layer element and the left release; only then does mouse
        /// movement move the selected layer.
        /// </summary>
        private bool mouseDowned;
        /// <summary>
        /// Index into images of the selected layer; its menu entry is at len - edit_index. It
        /// starts at 0 with no layers and is not reset on delete, so handlers first check it
        /// against images.Count.
        /// </summary>
        private int edit_index = 0;
        /// <summary>
        /// Time of the previous press on a picture layer, used to detect a second press within 350
        /// ms.
        /// </summary>
        DateTime lastClickTime;
        /// <summary>
        /// True while the right button is held; mouse movement then pans the whole canvas.
        /// </summary>
        private bool mouseDownedRight;
        /// <summary>
        /// Same ScaleTransform object as img_grid.RenderTransform, set in the constructor, so it
        /// always reflects the current zoom.
        /// </summary>
        ScaleTransform grid_scale;
        private bool ctrlDown = false;
        /// <summary>
        /// Set by the color-pick menu item; the next press on the window samples the screen color
        /// and then clears it.
        /// </summary>
        private bool down_for_color_select;

        /// <summary>
        /// Hides every layer-editing control and leaves only the canvas shown; used at start-up and
        /// after a layer is deleted, when no layer is shown as selected.
        /// </summary>
        private void StartHide()
        {
            Visibility hideOrShow = Visibility.Hidden;
            op.Visibility = hideOrShow;
            opacity_slider.Visibility = hideOrShow;
            X_text.Visibility = hideOrShow;
            Y_text.Visibility = hideOrShow;
            size_x.Visibility = hideOrShow;
            size_y.Visibility = hideOrShow;
            reset_button.Visibility = hideOrShow;
            font_text.Visibility = hideOrShow;
            font_slider.Visibility = hideOrShow;
            text_inputText.Visibility = hideOrShow;
            color_button.Visibility = hideOrShow;
            delete_layer.Visibility = hideOrShow;
            select_rect.Visibility = hideOrShow;
            fonts.Visibility = hideOrShow;
            img_grid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Layers bottom first; each entry is an Image or a Label, reached through dynamic or
        /// exact-type checks. New layers are appended, and each gets z index equal to the count
        /// before appending plus one.
        /// </summary>
        List<object> images = new List<object>();
        /// <summary>
        /// Canvas size in pixels; fill and noise layers are drawn at this size and new text is
        /// offset by half of it.
        /// </summary>
        private int projectWidth = 1250;
        private int projectHeight = 900;
        /// <summary>
        /// Last up to eight key presses, oldest first, checked for a fixed arrow-key sequence in
        /// Window_KeyDown.
        /// </summary>
        private List<System.Windows.Input.Key> keys = new List<System.Windows.Input.Key>();
        /// <summary>
        /// Folder name under "projects/" where layer files, layers.tip, project_info.dat and the
        /// icon are kept.
        /// </summary>
        public string currentProjectName = "project";
        /// <summary>
        /// Work time recorded before this session; on closing, the time since openTime is added to
        /// it.
        /// </summary>
        public TimeSpan workTime = new TimeSpan();
        DateTime openTime = DateTime.Now;
        public MainWindow()
        {
            InitializeComponent();
            StartHide();


            // A ScaleTransform on img_grid carries the zoom; the mouse wheel changes its ScaleX
            // and ScaleY in place.
            img_grid.RenderTransform = new ScaleTransform(1, 1);
            // Nearest-neighbour scaling keeps pixels sharp rather than smoothed when zoomed in.
            RenderOptions.SetBitmapScalingMode(img_grid, BitmapScalingMode.NearestNeighbor);
            // Height grows by 10, so with the defaults projectHeight becomes 910 from here on
            // while the width stays 1250.
            SetProjectSize(projectWidth, projectHeight + 10);
            grid_scale = img_grid.RenderTransform as ScaleTransform;

            Image image_ = new Image();

            Bitmap bmp = new Bitmap(projectWidth, projectHeight);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
            {
                using (SolidBrush colorBrush = new SolidBrush(System.Drawing.Color.FromArgb(255, 50, 50, 50)))
                {
                    g.FillRectangle(colorBrush, 0, 0, projectWidth, projectHeight);
                }
            }
            image_.Source = BitmapToImageSource(bmp);
            image_.Visibility = Visibility.Visible;
            image_.Stretch = Stretch.Fill;
            image_.RenderTransform = new ScaleTransform(1, 1);
            image_.LayoutTransform = new RotateTransform(0);

            // Filling the combo box selects its first entry, which raises fonts_SelectionChanged;
            // with images still empty its guard returns at once.
            FillFontComboBox(fonts);
        }

        /// <summary>
        /// Updates the stored size and the canvas element size together; the fields drive fill,
        /// noise and text placement.
        /// </summary>
        public void SetProjectSize(int w, int h)
        {
            projectHeight = h;
            projectWidth = w;
            img_grid.Width = w;
            img_grid.Height = h;
        }

        private void add_picture_button_Click(object sender, RoutedEventArgs e)
        {
            string path = string.Empty;
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.InitialDirectory = "c:\\";
                openFileDialog.Filter = "Image Files(*.png;*.jpg;*.bmp)|*.PNG;*.JPG;*.BMP|All files (*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    path = openFileDialog.FileName;
                    // The layer is built from the chosen path, then the file is copied into the
                    // project folder under its own name, so SaveProject can find it by the layer
                    // header.
                    AddPictureToProject(path);
                    SavePictureToProjectFolder(path);
                    delete_layer.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF image by encoding it as PNG into memory and decoding
        /// from there. OnLoad makes the decode happen inside EndInit, so the stream can be disposed
        /// when the using block ends while the returned image stays usable.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }
        /// <summary>
        /// Adds a picture file as a new top layer. It creates the Image in img_grid, gives it the
        /// next z index, loads it, and hooks the selection and double-press handlers. It then
        /// appends the Image to images and adds and selects its menu entry, so callers can rely on
        /// edit_index pointing at this layer afterwards.
        /// </summary>
        public void AddPictureToProject(string path)
        {
            Image image_ = new Image();
            img_grid.Children.Add(image_);
            image_.SetValue(Canvas.ZIndexProperty, images.Count + 1);
            image_.ClipToBounds = true;

            try
            {
                // The bitmap is disposed right after conversion, so the file is not held open. If
                // loading fails, the same path with ".png" appended is tried; an exception from
                // that second attempt is not caught here.
                using (Bitmap bmp = new Bitmap(path))
                    image_.Source = BitmapToImageSource(bmp);
            }
            catch
            {
                using (Bitmap bmp = new Bitmap(path+".png"))
                    image_.Source = BitmapToImageSource(bmp);
            }
            image_.Visibility = Visibility.Visible;
            image_.Stretch = Stretch.Uniform;
            image_.RenderTransform = new ScaleTransform(1, 1);
            image_.LayoutTransform = new RotateTransform(0);
            image_.MouseDown += MouseDownForSelect;
            image_.MouseDown += Image__MouseDown;
            images.Add(image_);

            // Must run after images.Add: AddToLayers selects the new entry, and OnItemClick reads
            // images at the index it derives from the menu.
            AddToLayers(path);
            img_grid.Background.Opacity = 1;
        }

        /// <summary>
        /// Two presses on a picture within 350 ms select its layer through the menu entry at len -
        /// index, the same path as clicking in the layers list. Example: presses 200 ms apart
        /// select; 400 ms apart, the second press only restarts the timer.
        /// </summary>
        private void Image__MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((DateTime.Now - lastClickTime).TotalMilliseconds <= 350)
            {
                edit_index = images.IndexOf(sender as Image);
                OnItemClick(layers_menu.Items[len - edit_index],null);
            }
            lastClickTime = DateTime.Now;
        }

        /// <summary>
        /// Starts a drag only for the left button; the position is taken relative to the window,
        /// matching Window_MouseMove_1.
        /// </summary>
        private void MouseDownForSelect(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                lastMousePoint = e.GetPosition(this);
                mouseDowned = true;
            }
        }

        /// <summary>
        /// In color-pick mode the next press anywhere on the window ends the mode, restores the
        /// arrow cursor and builds a layer from the picked color.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
               if(down_for_color_select)
               {
                down_for_color_select = false;
                window.Cursor = System.Windows.Input.Cursors.Arrow;
                SelectColorAndCopyToLayer();
               }
        }

        /// <summary>
        /// Any button release ends a left drag.
        /// </summary>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseDowned = false;
        }

        /// <summary>
        /// Moves the selected layer by shifting the left and top margins by the offset and the
        /// right and bottom margins by its negative, so the element keeps its size. Example:
        /// margins (10, 20, -10, -20) moved by (5, -3) become (15, 17, -15, -17).
        /// </summary>
        public void MoveSelectedTo(double x, double y)
        {
            if (edit_index >= images.Count)
                return;
            dynamic item = images[edit_index];
            double l = item.Margin.Left;
            double t = item.Margin.Top;
            double r = item.Margin.Right;
            double b = item.Margin.Bottom;
            item.Margin = new Thickness((l + x), (t + y), (r - x), (b - y));
        }
        /// <summary>
        /// Places the selected layer at an absolute offset using the same symmetric margin form (x,
        /// y, -x, -y) that LoadProject restores.
        /// </summary>
        public void SetPosToSelectedTo(double x, double y)
        {
            if (edit_index >= images.Count)
                return;
            dynamic item = images[edit_index];
            item.Margin = new Thickness(x, y, -x, -y);
        }
        /// <summary>
        /// Adds a menu entry at position 0, so the newest layer is listed first, with the file name
        /// as its header, then selects it. It expects the matching element to be already appended
        /// to images, so that len - 0 equals that element's index.
        /// </summary>
        public void AddToLayers(string path)
        {
            var mp = new MenuItem();
            mp.SetValue(DockPanel.DockProperty, Dock.Right);
            layers_menu.Items.Insert(0, mp);
            mp.Header = Path.GetFileName(path);
            mp.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 50, 50, 50));
            mp.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            mp.Height = 35;
            mp.Width = 460;
            mp.FontFamily = new System.Windows.Media.FontFamily("Century Gothic");
            mp.Click += OnItemClick;
            MenuItem ctx = new MenuItem();
            ctx.Header = Path.GetFileName(path);
            ctx.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 50, 50, 50));
            ctx.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            OnItemClick(mp,null);
        }
        /// <summary>
        /// Sets the parent menu entry's header from the text box, with a run of spaces appended.
        /// </summary>
        public void OnRenameItemClick(object sender, RoutedEventArgs args)
        {
            ((sender as TextBox).Parent as MenuItem).Header = (sender as TextBox).Text + "                                                                                ";
        }
        /// <summary>
        /// Selects the layer behind a menu entry. It maps the menu index to edit_index and copies
        /// size, margin and transform onto select_rect. It then highlights only this entry and
        /// shows and fills the controls for the layer's exact type. edit_index is set before any
        /// control value, because setting slider or text values raises their change handlers, which
        /// write straight back to images[edit_index].
        /// </summary>
        public void OnItemClick(object sender, RoutedEventArgs args = null)
        {
            item_edit_name.Content = (sender as MenuItem).Header;
            // Example: with three layers len is 2, so the top entry (index 0) gives edit_index 2
            // and the bottom entry gives 0.
            edit_index = len - layers_menu.Items.IndexOf(sender as MenuItem);
            dynamic item = images[edit_index];
            select_rect.Width = item.Width;
            select_rect.Height = item.Height;
            select_rect.Margin = item.Margin;
            select_rect.RenderTransform = item.RenderTransform as ScaleTransform;
            delete_layer.Visibility = Visibility.Visible;
            foreach (var item_ in layers_menu.Items)
            {
                (item_ as MenuItem).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,50,50,50));
            }
            (sender as MenuItem).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 80, 80, 100));
            if(images[edit_index].GetType() == typeof(Image))
            {
                font_slider.Visibility = Visibility.Hidden;
                font_text.Visibility = Visibility.Hidden;
                text_inputText.Visibility = Visibility.Hidden;
                size_x.Visibility = Visibility.Visible;
                size_y.Visibility = Visibility.Visible;
                X_text.Visibility = Visibility.Visible;
                Y_text.Visibility = Visibility.Visible;
                reset_button.Visibility = Visibility.Visible;
                color_button.Visibility = Visibility.Hidden;
                fonts.Visibility = Visibility.Hidden;
                op.Visibility = Visibility.Visible;
                opacity_slider.Visibility = Visibility.Visible;
                var img = images[edit_index] as Image;
                // Sliders use thousandths: opacity 0.4 shows as 400, and a scale of 1.5 as 1500.
                opacity_slider.Value = img.Opacity * 1000;
                size_x.Value = ((img.RenderTransform as ScaleTransform).ScaleX) * 1000;
                size_y.Value = ((img.RenderTransform as ScaleTransform).ScaleY) * 1000;
                layer_info.Content = "Слой: "+img.GetValue(Canvas.ZIndexProperty);
            }
            if (images[edit_index].GetType() == typeof(Label))
            {
                font_slider.Visibility = Visibility.Visible;
                font_text.Visibility = Visibility.Visible;
                text_inputText.Visibility = Visibility.Visible;
                color_button.Visibility = Visibility.Visible;
                reset_button.Visibility = Visibility.Hidden;
                size_x.Visibility = Visibility.Hidden;
                size_y.Visibility = Visibility.Hidden;
                X_text.Visibility = Visibility.Hidden;
                Y_text.Visibility = Visibility.Hidden;
                op.Visibility = Visibility.Visible;
                opacity_slider.Visibility = Visibility.Visible;
                fonts.Visibility = Visibility.Visible;
                var img = images[edit_index] as Label;
                opacity_slider.Value = img.Opacity * 1000;
                font_slider.Value = img.FontSize;
                // The label's FontFamily string is matched against the combo box items, which
                // FillFontComboBox filled with family source names.
                fonts.SelectedItem = img.FontFamily.ToString();
                color_button.Background = img.Foreground;
                // Setting the text box raises text_inputText_TextChanged, which rewrites the label
                // and its menu header with the same text.
                text_inputText.Text = img.Content.ToString();
                layer_info.Content = "Слой: " + img.GetValue(Canvas.ZIndexProperty);
            }
        }

        /// <summary>
        /// Applies slider value / 1000 as opacity to an Image or a Label; for example, 250 becomes
        /// 0.25.
        /// </summary>
        private void opacity_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (edit_index >= images.Count)
                return;
            if (images[edit_index].GetType() == typeof(Image))
            {
                (images[edit_index] as Image).Opacity = opacity_slider.Value / 1000;
            }
            if (images[edit_index].GetType() == typeof(Label))
            {
                (images[edit_index] as Label).Opacity = opacity_slider.Value / 1000;
            }
        }

        /// <summary>
        /// Replaces the picture's scale with a new ScaleTransform that takes X from the slider and
        /// keeps the current Y; slider 2000 means twice the width.
        /// </summary>
        private void size_x_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (edit_index >= images.Count)
                return;
            ScaleTransform scaleVal = new ScaleTransform();
            scaleVal.ScaleX = size_x.Value / 1000;
            scaleVal.ScaleY = ((images[edit_index] as Image).RenderTransform as ScaleTransform).ScaleY;
            select_rect.RenderTransform = ((dynamic)images[edit_index]).RenderTransform as ScaleTransform;
            if (images[edit_index].GetType() == typeof(Image))
            {
                (images[edit_index] as Image).RenderTransform = scaleVal;
            }
        }

        /// <summary>
        /// Counterpart to size_x: keeps the current X scale and takes Y from the slider.
        /// </summary>
        private void size_y_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (edit_index >= images.Count)
                return;
            ScaleTransform scaleVal = new ScaleTransform();
            scaleVal.ScaleX = ((images[edit_index] as Image).RenderTransform as ScaleTransform).ScaleX;
            scaleVal.ScaleY = size_y.Value / 1000;
            if (images[edit_index].GetType() == typeof(Image))
            {
                (images[edit_index] as Image).RenderTransform = scaleVal;
            }
        }

        /// <summary>
        /// Moving both sliders to 1000 raises their change handlers first; the final assignment
        /// then sets the scale to exactly 1 by 1.
        /// </summary>
        private void reset_Click(object sender, RoutedEventArgs e)
        {
            if (edit_index >= images.Count)
                return;
            ScaleTransform scaleVal = new ScaleTransform();
            scaleVal.ScaleX = 1;
            scaleVal.ScaleY = 1;
            size_x.Value = 1000;
            size_y.Value = 1000;
            if (images[edit_index].GetType() == typeof(Image))
            {
                (images[edit_index] as Image).RenderTransform = scaleVal;
            }
        }
        /// <summary>
        /// Exports the canvas as PNG. OpenFile creates or truncates the chosen file and closes it.
        /// The name is then forced to a .png extension, so "pic.jpg" becomes "pic.png" and "pic"
        /// becomes "pic.png".
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Stream myStream;
            SaveFileDialog SaveFileDialog1 = new SaveFileDialog();

          SaveFileDialog1.Filter = "png files (*.png)|*.png|All files (*.*)|*.*";
          SaveFileDialog1.FileName = "мемчик.png";
          SaveFileDialog1.FilterIndex = 1;
          SaveFileDialog1.RestoreDirectory = true;
          if (SaveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if ((myStream = SaveFileDialog1.OpenFile()) != null)
                {
                    myStream.Close();
                }
            }
            else
                return;
          string file = SaveFileDialog1.FileName;
            if (!System.IO.Path.HasExtension(file))
            {
                file += ".png";
            }
            else
            {
                file = System.IO.Path.ChangeExtension(file, ".png");
            }
            // The canvas background is transparent only during the capture, so the PNG keeps
            // transparency where no layer covers it; it is restored afterwards.
            img_grid.Background.Opacity = 0;
            CaptureScreen(img_grid, file);
            img_grid.Background.Opacity = 1;
        }

        private void Swap(object first, object second)
        {
            object buff = first;
            first = second;
            second = buff;
        }

        /// <summary>
        /// Moves the selected layer one step up. It swaps z indexes with the layer above, swaps
        /// their two menu entries and their two list slots, then moves edit_index along and
        /// reselects. The top layer (edit_index == len) and z indexes of 10000 or more are left
        /// alone.
        /// </summary>
        private void layer_up_Click(object sender, RoutedEventArgs e)
        {
            if (images.Count <= edit_index) return;
            if (len - edit_index == 0) return;
            dynamic item = images[edit_index];
            dynamic item2 = images[edit_index + 1];
            if ((int)item.GetValue(Canvas.ZIndexProperty) >= 10000)
                return;
            item.SetValue(Canvas.ZIndexProperty, (int)item.GetValue(Canvas.ZIndexProperty)+1);
            item2.SetValue(Canvas.ZIndexProperty, (int)item2.GetValue(Canvas.ZIndexProperty)-1);
            layer_info.Content = "Слой: " + item.GetValue(Panel.ZIndexProperty);
            List<ItemsControl> items = new List<ItemsControl>();
            items.AddRange(layers_menu.Items.OfType<ItemsControl>());
            // Menu positions len - edit_index - 1 and len - edit_index hold the layer above and
            // this one. Example: len 2 and edit_index 0 swap menu positions 1 and 2.
            items.Reverse(len - edit_index-1, 2);
            // The menu is cleared and refilled from the reordered copy, so entries change places
            // as a list rather than being moved one by one.
            layers_menu.Items.Clear();
            foreach (ItemsControl mi in items)
            {
                layers_menu.Items.Add(mi);
            }
            images.Reverse(edit_index, 2);
            edit_index++;
            // After edit_index++ the entry at len - edit_index is the moved layer, so reselecting
            // refreshes the controls for it.
            OnItemClick(layers_menu.Items[len - edit_index],null);
        }

        /// <summary>
        /// Mirror of layer_up_Click using the layer below. The bottom layer (edit_index 0) is left
        /// alone, and no z index limit applies.
        /// </summary>
        private void layer_down_Click(object sender, RoutedEventArgs e)
        {
            if (images.Count <= edit_index) return;
            if (edit_index == 0) return;
            dynamic item = images[edit_index];
            dynamic item2 = images[edit_index-1];
            item.SetValue(Canvas.ZIndexProperty, (int)item.GetValue(Canvas.ZIndexProperty)-1);
            item2.SetValue(Canvas.ZIndexProperty, (int)item2.GetValue(Canvas.ZIndexProperty)+1);
            layer_info.Content = "Layer: "+item.GetValue(Panel.ZIndexProperty);
            List<ItemsControl> items = new List<ItemsControl>();
            items.AddRange(layers_menu.Items.OfType<ItemsControl>());
            // Menu positions len - edit_index and the one after it hold this layer and the one
            // below. Example: len 2 and edit_index 1 swap positions 1 and 2.
            items.Reverse(len - edit_index, 2);
            layers_menu.Items.Clear();
            foreach (ItemsControl mi in items)
            {
                layers_menu.Items.Add(mi);
            }
            images.Reverse(edit_index-1, 2);
            edit_index--;
            OnItemClick(layers_menu.Items[len - edit_index], null);
        }

        private void add_text_button_Click(object sender, RoutedEventArgs e)
        {
            AddTextToProject("Text");
        }

        /// <summary>
        /// Adds a Label layer with white 30-point text. Its 10000 by 10000 size leaves room for
        /// long text. AddToLayers selects it, so the following MoveSelectedTo shifts this label by
        /// half the canvas: (625, 455) with the default size.
        /// </summary>
        private void AddTextToProject(string t)
        {
            Label label = new Label();
            label.Width = 10000;
            label.Height = 10000;
            label.MaxHeight = 10000;
            label.MaxWidth = 10000;
            img_grid.Children.Add(label);
            label.Content = t;
            label.MouseDown += MouseDownForSelect;
            label.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            label.FontSize = 30;
            label.SetValue(Canvas.ZIndexProperty, images.Count + 1);
            images.Add(label);
            AddToLayers(label.Content.ToString());
            MoveSelectedTo(projectWidth/2, projectHeight/2);
        }

        /// <summary>
        /// Highest valid menu index; with menu and images kept in step, it is also the index of the
        /// top layer in images.
        /// </summary>
        private int len
        {
            get { return layers_menu.Items.Count - 1; }
        }

        /// <summary>
        /// Changes the font size of a text layer and shows it truncated to an integer; for example,
        /// 30.7 shows as 30.
        /// </summary>
        private void font_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (images.Count <= edit_index) return;
            if(images[edit_index].GetType() == typeof(Label))
            {
                (images[edit_index] as Label).FontSize = font_slider.Value;
                font_text.Content = (int)(images[edit_index] as Label).FontSize;
            }
        }

        /// <summary>
        /// Keeps the label text and its menu header equal, which SaveProject relies on when it
        /// stores the header as the text.
        /// </summary>
        private void text_inputText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (images.Count <= edit_index) return;
            if (images[edit_index].GetType() == typeof(Label))
            {
                (images[edit_index] as Label).Content = text_inputText.Text;
                (layers_menu.Items[len - edit_index] as MenuItem).Header = text_inputText.Text;
            }
        }

        
        /// <summary>
        /// Opens a color dialog and, for text layers only, applies the chosen ARGB color to the
        /// label and to the color button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (images.Count <= edit_index) return;
            ColorDialog cld = new ColorDialog();
            if (cld.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (images[edit_index].GetType() == typeof(Label))
                {
                    SolidColorBrush b = new SolidColorBrush(System.Windows.Media.Color.FromArgb(cld.Color.A, cld.Color.R, cld.Color.G, cld.Color.B));
                    (images[edit_index] as Label).Foreground = b;
                    color_button.Background = b;
                }
            }

        }

        /// <summary>
        /// Writes this window object with BinaryFormatter to project.dat in the working directory.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream fs = new FileStream("project.dat", FileMode.OpenOrCreate))
            {
                bf.Serialize(fs, this);
                Console.WriteLine("Объект сериализован");
            }
        }

        /// <summary>
        /// Copies the layer list, selection and mouse state into a ProgramData object and writes it
        /// with BinaryFormatter to project.tip in the working directory.
        /// </summary>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            ProgramData pd = new ProgramData();
            pd.images = images;
            pd.edit_index = edit_index;
            pd.lastMousePoint = lastMousePoint;
            pd.mouseDowned = mouseDowned;
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream fs = new FileStream("project.tip", FileMode.OpenOrCreate))
            {
                bf.Serialize(fs, pd);
                Console.WriteLine("Объект сериализован");
            }
        }

        /// <summary>
        /// Adds a solid color layer from a color dialog; a cancelled dialog adds nothing.
        /// </summary>
        private void add_text_button_Copy_Click(object sender, RoutedEventArgs e)
        {
            ColorDialog cld = new ColorDialog();
            if (cld.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            AddFillToProject(cld.Color.R, cld.Color.G, cld.Color.B);
        }

        /// <summary>
        /// Builds a full-canvas bitmap of one opaque color as a new top layer. The header "solid
        /// color: R G B" is the only record of the color. SaveProject splits it on whitespace and
        /// parses parts 2 to 4, so "solid color: 10 20 30" gives 10, 20 and 30.
        /// </summary>
        private void AddFillToProject(byte r, byte g, byte b)
        {
            Image image_ = new Image();
            img_grid.Children.Add(image_);
            image_.Width = projectWidth;
            image_.Height = projectHeight;
            image_.SetValue(Canvas.ZIndexProperty, images.Count + 1);
            Bitmap bmp = new Bitmap(projectWidth, projectHeight);
            using (System.Drawing.Graphics g_ = System.Drawing.Graphics.FromImage(bmp))
            {
                using (SolidBrush colorBrush = new SolidBrush(System.Drawing.Color.FromArgb(255, r,g,b)))
                {
                    g_.FillRectangle(colorBrush, 0, 0, projectWidth, projectHeight);
                }
            }
            image_.Source = BitmapToImageSource(bmp);
            image_.Visibility = Visibility.Visible;
            image_.Stretch = Stretch.Fill;
            image_.RenderTransform = new ScaleTransform(1, 1);
            image_.LayoutTransform = new RotateTransform(0);
            image_.MouseDown += MouseDownForSelect;
            images.Add(image_);

            var path = "solid color: " + r + " "+g+" "+b;
            AddToLayers(path);
        }

        /// <summary>
        /// Lets the user pick a file and uses it as an opacity mask on the selected picture layer;
        /// a cancelled dialog leaves the layer unchanged.
        /// </summary>
        private void opacity_mask_selecter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string path = string.Empty;
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.InitialDirectory = "c:\\";
                openFileDialog.Filter = "Image Files(*.png;*.jpg;*.bmp)|*.PNG;*.JPG;*.BMP|All files (*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    path = openFileDialog.FileName;
                }
                else
                    return;
            }
            ImageBrush b = new ImageBrush();
            b.ImageSource = BitmapToImageSource(new Bitmap(path));
            (images[edit_index] as Image).OpacityMask = b;
        }

        /// <summary>
        /// Ctrl+V with a bitmap on the clipboard adds it as a layer. Modifiers must equal Control
        /// exactly, so Ctrl+Shift+V does not match. Ctrl+S saves the project.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.V && System.Windows.Clipboard.ContainsData(DataFormats.Dib))
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    BitmapSource imgSource = System.Windows.Clipboard.GetImage();
                    Image image_ = new Image();
                    img_grid.Children.Add(image_);
                    image_.SetValue(Canvas.ZIndexProperty, images.Count + 1);
                    image_.Source = imgSource;
                    image_.Visibility = Visibility.Visible;
                    image_.Stretch = Stretch.Uniform;
                    image_.RenderTransform = new ScaleTransform(1, 1);
                    image_.LayoutTransform = new RotateTransform(0);
                    image_.MouseDown += MouseDownForSelect;
                    images.Add(image_);

                    // The file name uses the count after appending, so the third layer is saved as
                    // "clipboard_img 3". The header matches it, so SaveProject finds the file and
                    // stores the layer as a picture.
                    SaveClipboardImageToFile("projects/" + currentProjectName + "/clipboard_img " + images.Count);
                    AddToLayers("clipboard_img "+images.Count);
                }
                // Marking the key handled stops the paste from reaching a focused control.
                e.Handled = true;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.S)
            {
                SaveProject();
            }
        }

        /// <summary>
        /// Encodes the current clipboard image as PNG to the given path, creating or overwriting
        /// the file.
        /// </summary>
        public static void SaveClipboardImageToFile(string filePath)
        {
            BitmapSource image = System.Windows.Clipboard.GetImage();

            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Only the first dropped file is used, and only with a lowercase .png, .jpg or .bmp
        /// extension, so "a.PNG" is ignored. The drop overlay is hidden in every case.
        /// </summary>
        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                string ext = Path.GetExtension(files[0]);
                if (ext==".png" || ext==".jpg" || ext==".bmp")
                {
                    AddPictureToProject(files[0]);
                    SavePictureToProjectFolder(files[0]);
                }
            }
            drop_logo.Opacity = 0;
            drop_logo.SetValue(Canvas.ZIndexProperty, -5);
        }

        /// <summary>
        /// Shows the drop overlay with z index 10003, above layers moved up by layer_up_Click,
        /// which stops at 10000.
        /// </summary>
        private void Window_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            drop_logo.Opacity = 1;
            drop_logo.SetValue(Canvas.ZIndexProperty, 10003);
        }

        private void Window_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            drop_logo.Opacity = 0;
            drop_logo.SetValue(Canvas.ZIndexProperty, -5);
        }

        /// <summary>
        /// Rotates a picture layer by changing the angle of its existing RotateTransform in place.
        /// As a layout transform, it also changes the space the element takes in layout.
        /// </summary>
        private void rotate_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (images.Count <= edit_index) return;
            if (images[edit_index].GetType() != typeof(Image)) return;
            RotateTransform rt = (images[edit_index] as Image).LayoutTransform as RotateTransform;
            rt.Angle = rotate_slider.Value;
        }

        /// <summary>
        /// Removes the selected layer from the canvas, the list and the menu. The menu index is
        /// computed after images.RemoveAt but before the menu removal, so len still counts the old
        /// entries and len - edit_index names the right one. The parameter defaults let replace
        /// call it without event arguments.
        /// </summary>
        public void delete_layer_Click(object sender=null, RoutedEventArgs e = null)
        {
            img_grid.Children.Remove(images[edit_index] as UIElement);
            images.RemoveAt(edit_index);
            string file_name = (layers_menu.Items[len - edit_index] as MenuItem).Header.ToString();
            layers_menu.Items.RemoveAt(len - edit_index);
            StartHide();
        }

        /// <summary>
        /// Each upward wheel step adds 0.05 to both zoom factors. A downward step subtracts 0.05
        /// only while ScaleX is above 0.1, so the zoom stops at about that level.
        /// </summary>
        private void Window_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                (img_grid.RenderTransform as ScaleTransform).ScaleX += 0.05f;
                (img_grid.RenderTransform as ScaleTransform).ScaleY += 0.05f;
            }
            else if ((img_grid.RenderTransform as ScaleTransform).ScaleX > 0.1)
            {
                (img_grid.RenderTransform as ScaleTransform).ScaleX -= 0.05f;
                (img_grid.RenderTransform as ScaleTransform).ScaleY -= 0.05f;
            }
        }

        /// <summary>
        /// Keeps a rolling window of the last eight keys by dropping the oldest when a ninth
        /// arrives. When the window reads Up Up Down Down Left Right Left Right, the window's
        /// colors switch to pink shades.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            keys.Add(e.Key);
            if (keys.Count == 9)
            {
                keys.RemoveAt(0);
            }
            
            if (keys.Count == 8)
            {
                if (keys[0] == System.Windows.Input.Key.Up &&
                    keys[1] == System.Windows.Input.Key.Up &&
                    keys[2] == System.Windows.Input.Key.Down &&
                    keys[3] == System.Windows.Input.Key.Down &&
                    keys[4] == System.Windows.Input.Key.Left &&
                    keys[5] == System.Windows.Input.Key.Right &&
                    keys[6] == System.Windows.Input.Key.Left &&
                    keys[7] == System.Windows.Input.Key.Right
                    )
                {
                    help_rect.Fill = new SolidColorBrush(System.Windows.Media.Colors.Pink);
                    help_rect_Copy.Fill = new SolidColorBrush(System.Windows.Media.Colors.DeepPink);
                    help_rect_Copy1.Fill = new SolidColorBrush(System.Windows.Media.Colors.LightPink);
                    menu_up.Background = new SolidColorBrush(System.Windows.Media.Colors.DeepPink);
                    window.Background = new SolidColorBrush(System.Windows.Media.Colors.HotPink);
                    grid.Background = new SolidColorBrush(System.Windows.Media.Colors.HotPink);
                    layers_menu.Background = new SolidColorBrush(System.Windows.Media.Colors.HotPink);
                }
            }

            // Tracks whether left Ctrl is held; Window_KeyUp clears it.
            if(e.Key == System.Windows.Input.Key.LeftCtrl)
            {
                ctrlDown = true;
            }
        }

        /// <summary>
        /// Builds a pack URI for a resource in the given assembly, defaulting to the calling one. A
        /// leading slash is dropped, so "/img/a.png" and "img/a.png" give the same URI.
        /// </summary>
        public static BitmapImage LoadBitmapFromResource(string pathInApplication, Assembly assembly = null)
        {
            if (assembly == null)
                assembly = Assembly.GetCallingAssembly();

            if (pathInApplication[0] == '/')
                pathInApplication = pathInApplication.Substring(1);
            return new BitmapImage(new Uri(@"pack://application:,,,/" + assembly.GetName().Name + ";component/" + pathInApplication, UriKind.Absolute));
        }
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftCtrl)
            {
                ctrlDown = false;
            }
        }

        /// <summary>
        /// Converts the mouse step since the last event into canvas units by dividing by the zoom.
        /// For example, a 10 pixel step at zoom 2 moves a layer 5 units, so it stays under the
        /// cursor.
        /// </summary>
        private void Window_MouseMove_1(object sender, MouseEventArgs e)
        {
            Point cur_point = e.GetPosition(this);
            double pos_x = cur_point.X - lastMousePoint.X;
            double pos_y = cur_point.Y - lastMousePoint.Y;
            lastMousePoint = cur_point;
            pos_x /= (img_grid.RenderTransform as ScaleTransform).ScaleX;
            pos_y /= (img_grid.RenderTransform as ScaleTransform).ScaleX;
            // Panning multiplies the step back by the zoom, so the canvas moves by the raw screen
            // distance. Shifting left/top and right/bottom in opposite directions keeps its size.
            if (mouseDownedRight)
            {
                var marging = img_grid.Margin;
                img_grid.Margin = new Thickness(
                    marging.Left+pos_x*grid_scale.ScaleX, 
                    marging.Top+ pos_y * grid_scale.ScaleY, 
                    marging.Right - pos_x * grid_scale.ScaleX, 
                    marging.Bottom - pos_y * grid_scale.ScaleY);
            }


            // Moving a layer needs the left button held after pressing on a layer; the panning
            // above runs either way.
            if (!mouseDowned)
                return;
            MoveSelectedTo(pos_x, pos_y);
        }

        /// <summary>
        /// Ends the left drag or the right-button pan, depending on which button was released.
        /// </summary>
        private void Window_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                mouseDowned = false;
            }
            if (e.ChangedButton == MouseButton.Right)
            {
                mouseDownedRight = false;
            }
        }

        /// <summary>
        /// Writes each layer to projects/&lt;name&gt;/layers.tip, walking the menu top to bottom so
        /// that menu index i pairs with images[len - i]. The type is inferred: a file in the
        /// project folder named like the header means a picture. Otherwise an Image is a fill and a
        /// Label is text.
        /// </summary>
        private void SaveProject(object sender=null, RoutedEventArgs e = null)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream fs = new FileStream("projects/" + currentProjectName + "/layers.tip", FileMode.OpenOrCreate))
            {
                List<LayerSaveData> saveData = new List<LayerSaveData>();
                for (int i = 0; i < layers_menu.Items.Count; i++)
                {
                    MenuItem item = layers_menu.Items[i] as MenuItem;
                    LayerSaveData lsd = new LayerSaveData();
                    // Picture, noise, clipboard and color-selection layers have their file in the
                    // project folder under the header name, so they take this branch and are
                    // stored by path.
                    if (File.Exists("projects/" + currentProjectName+"/" + item.Header?.ToString()))
                    {
                        lsd.type = LayerType.Image;
                        lsd.text = "projects/" + currentProjectName + "/" + item.Header?.ToString();
                        lsd.sizeX = ((images[len - i] as Image).RenderTransform as ScaleTransform).ScaleX;
                        lsd.sizeY = ((images[len - i] as Image).RenderTransform as ScaleTransform).ScaleY;
                        lsd.opacity = (images[len - i] as Image).Opacity;
                        lsd.posX = (images[len - i] as Image).Margin.Left;
                        lsd.posY = (images[len - i] as Image).Margin.Top;
                        lsd.blur = ((images[len - i] as Image).BitmapEffect as BlurBitmapEffect)?.Radius ?? 0;
                        saveData.Add(lsd);
                    }
                    else
                    {
                        if(images[len - i].GetType() == typeof(Image))
                        {
                            lsd.type = LayerType.Fill;
                            lsd.text = item.Header.ToString();
                            string[] parts = lsd.text.Split();
                            lsd.R = byte.Parse(parts[2]);
                            lsd.G = byte.Parse(parts[3]);
                            lsd.B = byte.Parse(parts[4]);
                            lsd.sizeX = ((images[len - i] as Image).RenderTransform as ScaleTransform).ScaleX;
                            lsd.sizeY = ((images[len - i] as Image).RenderTransform as ScaleTransform).ScaleY;
                            lsd.opacity = (images[len - i] as Image).Opacity;
                            lsd.posX = (images[len - i] as Image).Margin.Left;
                            lsd.posY = (images[len - i] as Image).Margin.Top;
                            lsd.blur = ((images[len - i] as Image).BitmapEffect as BlurBitmapEffect)?.Radius ?? 0;
                            saveData.Add(lsd);
                        }
                        if (images[len - i].GetType() == typeof(Label))
                        {
                            lsd.type = LayerType.Text;
                            lsd.text = item.Header.ToString();
                            // For text layers sizeX holds the font size.
                            lsd.sizeX = (images[len - i] as Label).FontSize;
                            lsd.opacity = (images[len - i] as Label).Opacity;
                            lsd.posX = (images[len - i] as Label).Margin.Left;
                            lsd.posY = (images[len - i] as Label).Margin.Top;
                            System.Windows.Media.Color c = ((images[len - i] as Label).Foreground as SolidColorBrush).Color;
                            lsd.R = c.R;
                            lsd.G = c.G;
                            lsd.B = c.B;
                            lsd.font_family = (images[len - i] as Label).FontFamily.ToString();
                            saveData.Add(lsd);
                        }
                    }
                }
                // The list is stored top first; LoadProject reverses it.
                bf.Serialize(fs, saveData);
            }
        }
        /// <summary>
        /// Rebuilds layers from layers.tip. The saved list is reversed so layers are added bottom
        /// first, which restores the stacking and menu order. Each Add call leaves edit_index on
        /// the new layer, so the lines after it apply scale, position, opacity, blur, color and
        /// font to that layer.
        /// </summary>
        public void LoadProject(object sender=null, RoutedEventArgs e = null)
        {
            string[] paths = Directory.GetFiles("projects/" + currentProjectName);
            List<string> files = new List<string>();
            for (int i = 0; i < paths.Length; i++)
            {
                files.Add(Path.GetFileName(paths[i]));
            }
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ProjectFileBinder();
            using (FileStream fs = new FileStream("projects/" + currentProjectName + "/layers.tip", FileMode.OpenOrCreate))
            {
                var saveData = (List<LayerSaveData>)bf.Deserialize(fs);
                saveData.Reverse();
                foreach (var item in saveData)
                {
                    if(item.type == LayerType.Image)
                    {
                        AddPictureToProject(item.text);
                        ((images[edit_index] as Image).RenderTransform as ScaleTransform).ScaleX = item.sizeX;
                        ((images[edit_index] as Image).RenderTransform as ScaleTransform).ScaleY = item.sizeY;
                        (images[edit_index] as Image).Margin = new Thickness(item.posX, item.posY, -item.posX, -item.posY);
                        (images[edit_index] as Image).Opacity = item.opacity;
                        if (item.blur > 0)
                            (images[edit_index] as Image).BitmapEffect = new BlurBitmapEffect() { Radius = item.blur };
                    }
                    if (item.type == LayerType.Fill)
                    {
                        AddFillToProject(item.R, item.G, item.B);
                        ((images[edit_index] as Image).RenderTransform as ScaleTransform).ScaleX = item.sizeX;
                        ((images[edit_index] as Image).RenderTransform as ScaleTransform).ScaleY = item.sizeY;
                        (images[edit_index] as Image).Margin = new Thickness(item.posX, item.posY, -item.posX, -item.posY);
                        (images[edit_index] as Image).Opacity = item.opacity;
                        if (item.blur > 0)
                            (images[edit_index] as Image).BitmapEffect = new BlurBitmapEffect() { Radius = item.blur };
                    }
                    if (item.type == LayerType.Text)
                    {
                        AddTextToProject(item.text);
                        (images[edit_index] as Label).FontSize = item.sizeX;
                        (images[edit_index] as Label).Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, item.R,item.G,item.B));
                        (images[edit_index] as Label).Margin = new Thickness(item.posX, item.posY, -item.posX, -item.posY);
                        (images[edit_index] as Label).Opacity = item.opacity;
                        (images[edit_index] as Label).FontFamily = new System.Windows.Media.FontFamily(item.font_family);
                    }
                }
            }
            // Selects the bottom layer; the last menu entry maps to edit_index 0.
            if(layers_menu.Items.Count > 0)
                OnItemClick(layers_menu.Items[layers_menu.Items.Count - 1], null);
        }

        private void Window_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                mouseDownedRight = true;
            }
        }

        /// <summary>
        /// Copies a file into the project folder under its file name and leaves an existing file of
        /// the same name untouched.
        /// </summary>
        public void SavePictureToProjectFolder(string path)
        {
            string _path = "projects/" + currentProjectName+ "/"+ System.IO.Path.GetFileName(path);
            if (System.IO.File.Exists(_path))
                return;
            System.IO.File.Copy(path, _path);
        }

        /// <summary>
        /// On closing, saves the layers and captures the whole window as project_icon.png if no
        /// icon exists yet. It then adds this session's time to the stored work time, records the
        /// close time in project_info.dat and shuts the application down.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveProject();
            if (!File.Exists("projects/" + currentProjectName + "/project_icon.png"))
            {
                CaptureScreen(window, "projects/" + currentProjectName + "/project_icon.png");
            }
            ProjectInfo pi = new ProjectInfo();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ProjectFileBinder();
            //Чтение
            using (FileStream fs = new FileStream("projects/" + currentProjectName + "/project_info.dat", FileMode.OpenOrCreate))
            {
                pi = (ProjectInfo)bf.Deserialize(fs);
            }

            // Example: 2 hours recorded before opening plus 30 minutes since openTime gives 2.5
            // hours.
            pi.workTime = workTime + (DateTime.Now-openTime);
            pi.lastWork = DateTime.Now;
            //Запись
            using (FileStream fs = new FileStream("projects/" + currentProjectName + "/project_info.dat", FileMode.OpenOrCreate))
            {
                bf.Serialize(fs, pi);
            }
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Renders an element to an image file; zero width or height returns without writing
        /// anything.
        /// </summary>
        public void CaptureScreen(UIElement source, string destination)
        {
            if (source.RenderSize.Width == 0)
                return;
            if (source.RenderSize.Height == 0)
                return;
            RenderOptions.SetEdgeMode(source, EdgeMode.Aliased);

            // Drawing through a VisualBrush into a rectangle at the origin captures the element's
            // own content without its offset in the window.
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(source), null, new Rect(source.RenderSize));
            }

            // At 96 DPI one bitmap pixel equals one device-independent unit, so a 1250 by 910
            // canvas gives a 1250 by 910 image.
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                (int)Math.Round(source.RenderSize.Width),
                (int)Math.Round(source.RenderSize.Height),
                96, 96,
                PixelFormats.Default);

            rtb.Render(dv);

            // The JPEG encoder is used only for an exact ".jpg" extension; anything else is saved
            // as PNG.
            BitmapEncoder bitmapEncoder = Path.GetExtension(destination) == ".jpg" ? (BitmapEncoder)new JpegBitmapEncoder() : new PngBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(rtb));

            using (var fileStream = new FileStream(destination, FileMode.Create))
            {
                bitmapEncoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Applies the chosen font family to the selected layer; OnItemClick shows this combo box
        /// only for text layers.
        /// </summary>
        private void fonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (images.Count <= edit_index) return;
            (images[edit_index] as Label).FontFamily = new System.Windows.Media.FontFamily(fonts.SelectedValue.ToString());
        }

        /// <summary>
        /// Opens a non-modal blur editor for a picture layer. The target Image is kept in Tag, so
        /// the effect lands on that layer even if the selection changes while the editor is open.
        /// </summary>
        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            if (images.Count <= edit_index) return;
            if (images[edit_index].GetType() != typeof(Image))
                return;
            BlurMaker bm = new BlurMaker();
            bm.InitializeComponent();
            bm.SetImage((images[edit_index] as Image).Source);
            bm.Tag = images[edit_index];
            bm.Show();
            bm.Closing += Bm_Closing;
        }

        /// <summary>
        /// Applies the editor's blur only when it reports success.
        /// </summary>
        private void Bm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (((BlurMaker)sender).success == false)
                return;
            BlurBitmapEffect eff = ((BlurMaker)sender).eff;
            (((BlurMaker)sender).Tag as Image).BitmapEffect = eff;
        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            AddNoiseToProject();
        }

        /// <summary>
        /// Adds a full-canvas layer of random grey noise, where each pixel uses one random byte for
        /// red, green and blue. The bitmap is saved into the project folder as "Noise N", with N
        /// the layer count. That name becomes the header, so SaveProject treats the layer as a
        /// picture.
        /// </summary>
        private void AddNoiseToProject()
        {
            Image image_ = new Image();
            img_grid.Children.Add(image_);
            image_.Width = projectWidth;
            image_.Height = projectHeight;
            image_.SetValue(Canvas.ZIndexProperty, images.Count + 1);
            Bitmap bmp = new Bitmap(projectWidth, projectHeight);
            System.Random rnd = new System.Random();
            for (int i = 0; i < projectWidth; i++)
            {
                for (int j = 0; j < projectHeight; j++)
                {
                    byte[] bytesArray = new byte[1];
                    rnd.NextBytes(bytesArray);
                    bmp.SetPixel(i, j, System.Drawing.Color.FromArgb(255, bytesArray[0],bytesArray[0],bytesArray[0]));
                }
            }
            image_.Source = BitmapToImageSource(bmp);
            image_.Visibility = Visibility.Visible;
            image_.Stretch = Stretch.Fill;
            image_.RenderTransform = new ScaleTransform(1, 1);
            image_.LayoutTransform = new RotateTransform(0);
            image_.MouseDown += MouseDownForSelect;
            images.Add(image_);

            var name = "Noise " + images.Count;
            var path = System.IO.Path.Combine("projects",currentProjectName,name);
            bmp.Save(path);
            AddToLayers(name);
        }

        /// <summary>
        /// Enters color-pick mode with a pen cursor; Window_MouseDown handles the next press.
        /// </summary>
        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            down_for_color_select = true;
            window.Cursor = System.Windows.Input.Cursors.Pen;
        }

        /// <summary>
        /// Reads the screen color at a point in screen coordinates by copying that one pixel into a
        /// 1 by 1 bitmap.
        /// </summary>
        private static System.Drawing.Color GetPixel(System.Drawing.Point position)
        {
            System.Drawing.Color color;

            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(1, 1))
            {
                using (System.Drawing.Graphics G = System.Drawing.Graphics.FromImage(bmp))
                {
                    G.CopyFromScreen(position, new System.Drawing.Point(0, 0), new System.Drawing.Size(1, 1));
                }
                color = bmp.GetPixel(0, 0);
            }

            return color;
        }
        
        /// <summary>
        /// Builds a new layer from the selected picture's file that holds only the pixels close to
        /// the screen color under the cursor; all other pixels stay transparent. A layer with no
        /// file of the header name in the project folder is skipped.
        /// </summary>
        private void SelectColorAndCopyToLayer()
        {
            if (images.Count <= edit_index) return;
            var path = "projects/" + currentProjectName + "/" + (layers_menu.Items[len - edit_index] as MenuItem).Header.ToString();
            if (!System.IO.File.Exists(path))
            {
                return;
            }
            // The color is read at the cursor's current screen position, which is where the press
            // happened.
            System.Drawing.Color targetColor = GetPixel(System.Windows.Forms.Cursor.Position);
            var img = new Bitmap(path);

            var wight = img.Width;
            var height = img.Height;

            var newImg = new Bitmap(wight, height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newImg))
            {
                using (SolidBrush colorBrush = new SolidBrush(System.Drawing.Color.FromArgb(0, 0, 0, 0)))
                {
                    g.FillRectangle(colorBrush, 0, 0, projectWidth, projectHeight);
                }
            }
            // A pixel is kept when each channel differs from the picked color by at most 35.
            // Example: picked (100, 150, 200) keeps (120, 140, 230) and drops (140, 150, 200),
            // whose red differs by 40.
            for (int i = 0; i < wight; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    var getedColor = img.GetPixel(i, j);
                    var disR = targetColor.R- getedColor.R;
                    var disG = targetColor.G- getedColor.G;
                    var disB = targetColor.B- getedColor.B;
                    if (disR>=-35&&disR<=35 && disG >= -35 && disG <= 35 && disB >= -35 && disB <= 35)
                    {
                        newImg.SetPixel(i,j,getedColor);
                    }
                }
            }

            // The result is saved beside the other project files under the name used as its
            // header, so the new layer can later be saved as a picture.
            var filename = "selectedColor " + images.Count;
            newImg.Save("projects/"+currentProjectName+ "/" + filename);
            AddPictureToProject("projects/" + currentProjectName + "/" +filename);
        }

        /// <summary>
        /// Same flow as the PNG export but forces a .jpg extension, which makes CaptureScreen pick
        /// the JPEG encoder.
        /// </summary>
        private void jpgExport(object sender, RoutedEventArgs e)
        {
            Stream myStream;
            SaveFileDialog SaveFileDialog1 = new SaveFileDialog();

            SaveFileDialog1.Filter = "jpg files (*.jpg)|*.jpg|All files (*.*)|*.*";
            SaveFileDialog1.FileName = "мемчик.jpg";
            SaveFileDialog1.FilterIndex = 1;
            SaveFileDialog1.RestoreDirectory = true;
            if (SaveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if ((myStream = SaveFileDialog1.OpenFile()) != null)
                {
                    myStream.Close();
                }
            }
            else
                return;
            string file = SaveFileDialog1.FileName;
            if (!System.IO.Path.HasExtension(file))
            {
                file += ".jpg";
            }
            else
            {
                file = System.IO.Path.ChangeExtension(file, ".jpg");
            }
            img_grid.Background.Opacity = 0;
            CaptureScreen(img_grid, file);
            img_grid.Background.Opacity = 1;
        }

        /// <summary>
        /// Opens the modal tint dialog for a picture layer that has a file in the project folder,
        /// passing it the layer index and the file path.
        /// </summary>
        private void MenuItem_Click_6(object sender, RoutedEventArgs e)
        {
            if (images.Count <= edit_index) return;
            var path = (layers_menu.Items[len - edit_index] as MenuItem).Header.ToString();
            path = "projects/" + currentProjectName + "/" + path;
            if (!System.IO.File.Exists(path))
            {
                return;
            }
            ColorTInt cti = new ColorTInt();
            cti.InitializeComponent();
            cti.item_index = edit_index;
            cti.LoadImg(path);
            cti.ShowDialog();
        }
        
        /// <summary>
        /// Adds the source name of every installed font family and selects the first. Any exception
        /// is swallowed, leaving whatever entries were added before it.
        /// </summary>
        public void FillFontComboBox(System.Windows.Controls.ComboBox comboBoxFonts)
        {
            try
            {
                foreach (System.Windows.Media.FontFamily e in Fonts.SystemFontFamilies)
                {
                    comboBoxFonts.Items.Add(e.Source);
                }
                comboBoxFonts.SelectedIndex = 0;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces the selected layer with a recolored bitmap. It closes the given dialog, deletes
        /// the layer at edit_index, saves the bitmap next to fn as &lt;name&gt;_colored.png and
        /// adds it as a new top layer. Example: "projects/p/cat.png" becomes
        /// "projects/p/cat_colored.png".
        /// </summary>
        public void replace(Bitmap bmp, string fn, ColorTInt t)
        {
            t.Close();
            delete_layer_Click();
                    fn = Path.GetDirectoryName(fn) + "/" + Path.GetFileNameWithoutExtension(fn) + "_colored.png";
                    bmp.Save(fn);
                    this.AddPictureToProject(fn);
        }
    }
}
