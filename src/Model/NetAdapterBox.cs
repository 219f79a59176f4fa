using System.Collections.ObjectModel;
using System.Net.NetworkInformation;

namespace EspressivoMaster.Model
{
    /// <summary>
    /// The network adapters listed in the connection dialog.
    /// </summary>
    public class NetAdapterBox
    {
        public ObservableCollection<NetworkInterface> InterfaceList { get; set; }

        public NetAdapterBox()
        {
            InterfaceList = new ObservableCollection<NetworkInterface>();
        }
    }
}
