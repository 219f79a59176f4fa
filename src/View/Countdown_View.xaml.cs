using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EspressivoMaster.Model;

namespace EspressivoMaster.View
{
    /// <summary>
    /// Counts down once a second through the view model's Countdown properties. At zero it sets
    /// CountdownFinished and closes its window; closed any other way, CountdownFinished stays false.
    /// </summary>
    public partial class Countdown_View : UserControl
    {
        public Countdown_View(MainViewModel vm, string text, int seconds)
        {
            vm.CountdownText = text;
            vm.CountdownMaxValue = seconds;
            vm.CountdownFinished = false;
            vm.CountdownValue = seconds;
            InitializeComponent();

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, e) =>
            {
                vm.CountdownValue--;
                if (vm.CountdownValue <= 0)
                {
                    timer.Stop();
                    vm.CountdownFinished = true;
                    Window.GetWindow(this).Close();
                }
            };
            timer.Start();
        }
    }
}
