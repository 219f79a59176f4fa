using System.Windows;
using EspressivoMaster.Model;

namespace EspressivoMaster.View
{
    /// <summary>
    /// Creates the view model behind every window. The chosen language is saved on every change
    /// and read by App at the next start.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainViewModel vm = new MainViewModel { MainWindow = this, Language = App.StartLanguage };
            vm.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Language")
                {
                    App.SaveLanguage(vm.Language);
                }
            };
            DataContext = vm;
        }
    }
}
