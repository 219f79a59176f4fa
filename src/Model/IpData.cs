using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace EspressivoMaster.Model
{
    /// <summary>
    /// One named address of the connection dialog.
    /// </summary>
    public class IpDataset
    {
        public string Name { get; set; }
        public string Ip { get; set; }

        public override string ToString()
        {
            return Name + " (" + Ip + ")";
        }
    }

    /// <summary>
    /// The named IP datasets of the connection dialog. They are saved to a JSON file in the user's
    /// application-data folder on every change and read back at start.
    /// </summary>
    public class IpData : INotifyPropertyChanged
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "KeyboardSetup");

        private readonly string _file;
        private string _currentIp = "";
        private string _newDatasetName = "";
        private int _ipListSelected = -1;

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<IpDataset> IpList { get; set; }

        public IpData(string file = null)
        {
            _file = file ?? Path.Combine(Folder, "IpData.json");
            if (File.Exists(_file))
            {
                IpList = JsonSerializer.Deserialize<ObservableCollection<IpDataset>>(File.ReadAllText(_file));
            }
            else
            {
                IpList = new ObservableCollection<IpDataset>();
            }
        }

        public string CurrentIp
        {
            get { return _currentIp; }
            set
            {
                _currentIp = value;
                OnPropertyChanged("CurrentIp");
            }
        }

        public string NewDatasetName
        {
            get { return _newDatasetName; }
            set
            {
                _newDatasetName = value;
                OnPropertyChanged("NewDatasetName");
            }
        }

        /// <summary>
        /// Choosing a dataset puts its address into CurrentIp.
        /// </summary>
        public int IpListSelected
        {
            get { return _ipListSelected; }
            set
            {
                _ipListSelected = value;
                if (value >= 0 && value < IpList.Count)
                {
                    CurrentIp = IpList[value].Ip;
                }
                OnPropertyChanged("IpListSelected");
            }
        }

        /// <summary>
        /// IPAddress.Parse reads a part with a leading zero as octal, so "192.168.001.010" would
        /// become 192.168.1.8. Each part loses its leading zeros, and "000" becomes "0".
        /// </summary>
        public string IpAddressLeadingZeroRemoval(string ip)
        {
            return string.Join(".", ip.Split('.').Select(part => part.Length > 1 ? part.TrimStart('0').PadLeft(1, '0') : part));
        }

        public void AddIpDataset(string name, IPAddress ip)
        {
            IpList.Add(new IpDataset { Name = name, Ip = ip.ToString() });
            Save();
            IpListSelected = IpList.Count - 1;
        }

        public void RemoveIpDataset()
        {
            IpList.RemoveAt(IpListSelected);
            Save();
            IpListSelected = -1;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(IpList));
        }

        private void OnPropertyChanged(string text)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(text));
            }
        }
    }
}
