using System;
using System.Windows;

using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace Texture_Impact
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        private App()
        {
            System.Windows.Media.MediaPlayer Player_ = new System.Windows.Media.MediaPlayer();
            Player_.Open(new System.Uri("startup.mp3", UriKind.Relative));
            Player_.Position = new TimeSpan(0, 0, 0, 0, 1);
            Player_.Volume = 0.5;
            Player_.Play();

            System.Threading.Thread.Sleep(2000);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("TextureHubWindow.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            var sp = new SplashScreen("splash_1.5.png");
            sp.Show(true);
            
            Texture_Impact.App app = new Texture_Impact.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
