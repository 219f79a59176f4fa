using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EspressivoMaster.Model;

namespace EspressivoMaster.View
{
    /// <summary>
    /// "Please wait" that closes its window once the named bool property of the view model reaches
    /// the awaited state: false when inverted, true otherwise. After three seconds it closes
    /// anyway, so that a lost reply cannot hold the program.
    /// </summary>
    public partial class UC_Waiting : UserControl
    {
        public UC_Waiting(MainViewModel vm, string name, bool inverted)
        {
            InitializeComponent();
            PropertyInfo property = vm.GetType().GetProperty(name);
            DateTime end = DateTime.Now.AddSeconds(3);
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };
            timer.Tick += (sender, e) =>
            {
                if ((bool)property.GetValue(vm) != inverted || DateTime.Now > end)
                {
                    timer.Stop();
                    Window.GetWindow(this).Close();
                }
            };
            timer.Start();
        }
    }
}
