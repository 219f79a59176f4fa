/*
 * Runs the desktop side of a plain-text TCP link to a controller and backs every dialog of the WPF
 * window. Button commands call Exe and CanExe pairs, and these send short ASCII commands through
 * TelnetSend. Connect opens the socket with a 700 ms timeout and starts RxData on a worker task.
 * RxData feeds each received chunk to TcpDataParser, which updates IsConnected, Firmware and
 * IsBusy and appends the text to TelnetPrompt. Multi-step sequences alternate TelnetSend with the
 * modal WaitWindow, and the wizard handlers move the shared IsWizardVisible page state between
 * EWIZARD values.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EspressivoMaster.View;

namespace EspressivoMaster.Model
{
    /// <summary>
    /// Every dialog opened here gets this instance as its DataContext, so dialogs and the main
    /// window bind to one shared state and one command set.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private bool _isConnected;
        /// <summary>
        /// Set by TcpDataParser when a chunk contains ".TXT written"; SaveConfig clears it before
        /// sending and WaitForSdHandle polls it from a worker task.
        /// </summary>
        private bool _isSdHandleFinished;
        /// <summary>
        /// Raised by TelnetSend before each write and cleared by TcpDataParser on any chunk
        /// containing "done", or by TelnetSend itself when the write throws an IOException.
        /// </summary>
        private bool _IsBusy;
        private bool _isTripFineMode;
        private bool _isModeSetup;
        private bool _isModeCalib;
        private bool _isNewManualMode;
        private bool _isTelnetVisible;
        /// <summary>
        /// Page state shared by the new-manual, delete and calibration wizards; ExeCmdWizardNext,
        /// ExeCmdWizardPreview, ExeCmdWizardFinish and ExeCmdWizardManualDeleteAll all switch on
        /// it.
        /// </summary>
        private EWIZARD _isWizardVisible;
        private ELANGUAGES _language;
        /// <summary>
        /// Backing field of IsRecentFirmware, set from the version number in the connect banner.
        /// </summary>
        bool IsRecentFw = false;
        /// <summary>
        /// Kept after OpenCalibWizardWindow builds the calibration dialog, so ExeCmdWizardNext can
        /// add the manual name to its title while it is open.
        /// </summary>
        private Window _WindCalibration;

        /// <summary>
        /// Each command is built in InitCmd from an Exe handler and a CanExe predicate of the same
        /// base name; most predicates only require IsConnected.
        /// </summary>
        public ICommand CmdConnect { get; set; }
        public ICommand CmdIpAdd { get; set; }
        public ICommand CmdIpRemove { get; set; }
        public ICommand CmdConnectTelnet { get; set; }
        public ICommand CmdSaveNewDataset { get; set; }
        public ICommand CmdDisconnect { get; set; }
        public ICommand CmdSetupManualNew { get; set; }
        public ICommand CmdSetupManualDelete { get; set; }
        public ICommand CmdCalibStart { get; set; }
        public ICommand CmdCalibStop { get; set; }
        public ICommand CmdTripShorter { get; set; }
        public ICommand CmdTripLonger { get; set; }
        public ICommand CmdTripFineStart { get; set; }
        public ICommand CmdTripFineStop { get; set; }
        public ICommand CmdDynKop { get; set; }
        public ICommand CmdReset { get; set; }
        public ICommand CmdSettingsSpreadPlus { get; set; }
        public ICommand CmdSettingsSpreadMinus { get; set; }
        public ICommand CmdSettingsSpreadData { get; set; }
        public ICommand CmdSystemWriteFlashConfig { get; set; }
        public ICommand CmdSystemWriteFlashDelete { get; set; }
        public ICommand CmdSystemClearFlashConfigAll { get; set; }
        public ICommand CmdSystemWriteMasterDate { get; set; }
        public ICommand CmdSystemWriteMidiNote { get; set; }
        public ICommand CmdSystemWriteHwMaster { get; set; }
        public ICommand CmdSystemReadShowAllValue { get; set; }
        public ICommand CmdSystemReadSwMaster { get; set; }
        public ICommand CmdSystemReadSwSlave { get; set; }
        public ICommand CmdSystemReadHwMaster { get; set; }
        public ICommand CmdSystemReadMasterDate { get; set; }
        public ICommand CmdShowValue { get; set; }
        public ICommand CmdConfigSave { get; set; }
        public ICommand CmdTelnetSend { get; set; }
        public ICommand CmdTelnetDelete { get; set; }
        public ICommand CmdLanguage { get; set; }
        public ICommand CmdDynKopSaveOrgelCnf { get; set; }
        public ICommand CmdWizardNext { get; set; }
        public ICommand CmdWizardPreview { get; set; }
        public ICommand CmdWizardStart { get; set; }
        public ICommand CmdWizardFinish { get; set; }
        public ICommand CmdWizardAbort { get; set; }
        public ICommand CmdWizardManualDeleteAll { get; set; }
        public ICommand CmdWizardManualDeleteSingle { get; set; }
        public ICommand CmdWizardManualResetAll { get; set; }
        public ICommand CmdWizardCalibSave { get; set; }
        public ICommand CmdWizardCalibStart { get; set; }
        public ICommand CmdFontSize { get; set; }   
        public ICommand CmdSendByCr { get; set; }

        public ICommand CmdCouplerOpenPage { get; set; }
        public ICommand CmdCouplerTableSave { get; set; }
        public ICommand CmdCouplerTableImport { get; set; }
        public ICommand CmdCouplerTableExport { get; set; }
        public ICommand CmdCouplerTableUpload { get; set; }
        public ICommand CmdCouplerTableDownload { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Replaced by a new NetAdapterBox on every ExeCmdConnect and filled by FindNetworkAdapter
        /// before the connection dialog opens.
        /// </summary>
        public NetAdapterBox _NetworkAdapter { get; set; }

        double FirmwareLatestAvailable = 5.25;
        /// <summary>
        /// Created anew for each successful connection; CancelConnection cancels it to end the
        /// RxData loop.
        /// </summary>
        private CancellationTokenSource CTS;
        private TcpClient _tcpClient;
        private NetworkStream _netStream;
        private Task _taskRx;
        bool _isCalibFinished;
        /// <summary>
        /// Makes "gua" go out only after the first complete banner this instance sees; nothing sets
        /// it back to true, so later reconnects do not send it again.
        /// </summary>
        bool bOneTimeSend = true;
        /// <summary>
        /// Holds the start of a banner whose closing '&gt;' has not arrived yet; TcpDataParser
        /// prepends it to the next chunk.
        /// </summary>
        string _bannerStart = "";
        /// <summary>
        /// Serialises appends to TelnetPrompt, which come both from the receive task and from
        /// commands on the UI thread.
        /// </summary>
        private readonly object _telnetLock = new object();

        /// <summary>
        /// Adds each interface whose OperationalStatus is Up to _NetworkAdapter.InterfaceList.
        /// _NetworkAdapter must already exist, so ExeCmdConnect creates it just before calling
        /// this.
        /// </summary>
        void FindNetworkAdapter()
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up)
                {

                    _NetworkAdapter.InterfaceList.Add(networkInterface);
                }
            }
        }

        /// <summary>
        /// Races the connect against a 700 ms delay. Both continuations yield a TcpClient or null,
        /// so WhenAny can pick whichever finishes first. The method returns true only when the
        /// connect completes first and without a fault; a timeout and a refused or failed connect
        /// both return false.
        /// </summary>
        private bool ConnectWithTimeout(string addr, int iPort)
        {
            int timeout = 700;
            // Closes the client of any earlier attempt, so every attempt starts on a fresh socket.
            if (_tcpClient != null) _tcpClient.Close();
            _tcpClient = new TcpClient();

            // Completes with null after 700 ms; ExecuteSynchronously runs the continuation on the
            // thread that completes the delay, with no extra scheduling.
            var timeoutTask = Task.Delay(timeout)
                .ContinueWith<TcpClient>(task => null,
                                         TaskContinuationOptions.ExecuteSynchronously);

            // Maps a faulted connect to null and a successful one to the client, so it shares one
            // result type with the timeout branch.
            var connectTask = _tcpClient.ConnectAsync(addr, iPort)
                .ContinueWith<TcpClient>(task => task.IsFaulted ? null : _tcpClient,
                                         TaskContinuationOptions.ExecuteSynchronously);

            var task = Task.WhenAny(connectTask, timeoutTask).Unwrap();
            // Blocks the calling thread for up to about 700 ms; when reached from a command
            // handler, that thread is the UI thread.
            task.Wait();



            // null  => timeout, result of the connect task otherwise.
            if (task.Result == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Receive loop run on a worker task by Connect. It reads up to 256 bytes at a time, builds
        /// a string from them and passes it to TcpDataParser, one call per read. KeepAlive lets the
        /// OS probe an idle link. The loop ends only when the token is cancelled, or when an
        /// exception escapes from the parser into the outer catch.
        /// </summary>
        private async Task RxData(CancellationToken ct)
        {
            byte[] rx_data = new byte[256];
            _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            _netStream = _tcpClient.GetStream();

            int recv = 0;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        // Read blocks until bytes arrive or the stream is closed. CancelConnection
                        // cancels the token before it closes the stream, so a Read that fails
                        // after the close lands in the catch, and the while test then sees the
                        // cancellation.
                        recv = _netStream.Read(rx_data, 0, rx_data.Length);
                    }
                    catch (Exception)
                    {
                        // A failed read received nothing, so the last chunk is not parsed again.
                        recv = 0;
                    }

                    // When Read returns 0 because the peer closed the stream, the loop keeps
                    // polling, with only this 1 ms pause between reads, until it is cancelled.
                    Thread.Sleep(1);

                    if (recv > 0)
                    {
                        string temp = "";
                        // Each byte becomes the char with the same code, with no multi-byte
                        // decoding; bytes 65 and 66 give "AB".
                        for (int i = 0; i < recv; i++)
                        {
                            temp += ((char)rx_data[i]).ToString();
                        }
                        TcpDataParser(temp);
                    }
                }

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// On success this creates a fresh CTS, takes the stream, starts RxData and sets
        /// IsConnected; on failure it disposes the client. IsConnecting is cleared in both cases.
        /// </summary>
        private void Connect(string addr, int port)
        {
            if (ConnectWithTimeout(addr, port))
            {
                CTS = new CancellationTokenSource();
                // TelnetSend writes through _netStream, so the stream is set here before
                // IsConnected enables the commands that send.
                _netStream = _tcpClient.GetStream();
                _taskRx = Task.Run(() => RxData(CTS.Token), CTS.Token);
                IsConnected = true;
                IsConnecting = false;
            }
            else
            {
                _tcpClient.Dispose();
                IsConnected = false;
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Pairs every ICommand property with its execute handler and can-execute predicate; the
        /// constructor calls this before it fills the lists.
        /// </summary>
        private void InitCmd()
        {
            CmdConnect = new Commands(ExeCmdConnect, CanExeConnect);
            CmdDisconnect = new Commands(ExeCmdDisconnect, CanExeDisconnect);
            CmdReset = new Commands(ExeCmdReset, CanExeReset);
            CmdSetupManualNew = new Commands(ExeCmdSetupManualNew, CanExeSetupManualNew);
            CmdSetupManualDelete = new Commands(ExeCmdSetupManualDelete, CanExeSetupManualDelete);
            CmdCalibStart = new Commands(ExeCmdCalibStart, CanExeCalibStart);
            CmdCalibStop = new Commands(ExeCmdCalibStop, CanExeCalibStop);
            CmdTripShorter = new Commands(ExeCmdTripShorter, CanExeTripShorter);
            CmdTripLonger = new Commands(ExeCmdTripLonger, CanExeTripLonger);
            CmdTripFineStart = new Commands(ExeCmdTripFineStart, CanExeTripFineStart);
            CmdTripFineStop = new Commands(ExeCmdTripFineStop, CanExeTripFineStop);
            CmdDynKop = new Commands(ExeCmdDynKop, CanExeDynKop);
            CmdDynKopSaveOrgelCnf = new Commands(ExeCmdDynKopSaveOrgelCnf, CanExeCmdDynKopSaveOrgelCnf);
            CmdSettingsSpreadPlus = new Commands(ExeCmdSettingsSpreadPlus, CanExeCmdSettingsSpreadPlus);
            CmdSettingsSpreadMinus = new Commands(ExeCmdSettingsSpreadMinus, CanExeCmdSettingsSpreadMinus);
            CmdSettingsSpreadData = new Commands(ExeCmdSettingsSpreadData, CanExeCmdSettingsSpreadData);
            CmdSystemWriteFlashConfig = new Commands(ExeCmdSystemWriteFlashConfig, CanExeCmdSystemWriteFlashConfig);
            CmdSystemWriteFlashDelete = new Commands(ExeCmdSystemWriteFlashDelete, CanExeCmdSystemWriteFlashDelete);
            CmdSystemClearFlashConfigAll = new Commands(ExeCmdSystemClearFlashConfigAll, CanExeCmdSystemClearFlashConfigAll);
            CmdSystemWriteMasterDate = new Commands(ExeCmdSystemWriteMasterDate, CanExeCmdSystemWriteMasterDate);
            CmdSystemWriteMidiNote = new Commands(ExeCmdSystemWriteMidiNote, CanExeCmdSystemWriteMidiNote);
            CmdSystemWriteHwMaster = new Commands(ExeCmdSystemWriteHwMaster, CanExeCmdSystemWriteHwMaster);
            CmdSystemReadShowAllValue = new Commands(ExeCmdSystemReadShowAllValue, CanExeCmdSystemReadShowAllValue);
            CmdSystemReadSwMaster = new Commands(ExeCmdSystemReadSwMaster, CanExeCmdSystemReadSwMaster);
            CmdSystemReadSwSlave = new Commands(ExeCmdSystemReadSwSlave, CanExeCmdSystemReadSwSlave);
            CmdSystemReadHwMaster = new Commands(ExeCmdSystemReadHwMaster, CanExeCmdSystemReadHwMaster);
            CmdSystemReadMasterDate = new Commands(ExeCmdSystemReadMasterDate, CanExeCmdSystemReadMasterDate);
            CmdShowValue = new Commands(ExeCmdShowValue, CanExeCmdShowValue);
            CmdConfigSave = new Commands(ExeCmdConfigSave, CanExeCmdConfigSave);
            CmdTelnetSend = new Commands(ExeCmdTelnetSend, CanExeCmdTelnetSend);
            CmdTelnetDelete = new Commands(ExeCmdTelnetDelete, CanExeCmdTelnetDelete);
            CmdLanguage = new Commands(ExeCmdLanguage, CanExeLanguage);
            CmdSendByCr = new Commands(ExeCmdSendByCR, CanExeSendByCR);
            CmdWizardNext = new Commands(ExeCmdWizardNext, CanExeCmdWizardNext);
            CmdWizardPreview = new Commands(ExeCmdWizardPreview, CanExeCmdWizardPreview);
            CmdWizardStart = new Commands(ExeCmdWizardStart, CanExeCmdWizardStart);
            CmdWizardFinish = new Commands(ExeCmdWizardFinish, CanExeCmdWizardFinish);
            CmdWizardAbort = new Commands(ExeCmdWizardAbort, CanExeCmdWizardAbort);
            CmdWizardManualDeleteAll = new Commands(ExeCmdWizardManualDeleteAll, CanExeCmdWizardManualDeleteAll);
            CmdWizardManualDeleteSingle = new Commands(ExeCmdWizardManualDeleteSingle, CanExeCmdWizardManualDeleteSingle);
            CmdWizardManualResetAll = new Commands(ExeCmdWizardManualResetAll, CanExeCmdWizardManualResetAll);
            CmdWizardCalibSave = new Commands(ExeCmdWizardCalibSave, CanExeCmdWizardCalibSave);
            CmdWizardCalibStart = new Commands(ExeCmdWizardCalibStart, CanExeCmdWizardCalibStart);
            CmdFontSize = new Commands(ExeCmdFontSize, CanExeCmdFontSize);
            CmdConnectTelnet = new Commands(ExeCmdConnectTelnet, CanExeCmdConnectTelnet);
            CmdIpAdd = new Commands(ExeCmdIpAdd, CanExeCmdIpAdd);
            CmdIpRemove = new Commands(ExeCmdIpRemove, CanExeCmdIpRemove);
            CmdSaveNewDataset = new Commands(ExeCmdSaveNewDataset, CanExeCmdSaveNewDataset);
            CmdCouplerOpenPage = new Commands(ExeCmdOpenCouplerLandingPage, CanExeConnectCouplerLandingPage);
            CmdCouplerTableDownload = new Commands(ExeCmdOpenCouplerTableDownload, CanExeConnectCouplerTableDownload);
            CmdCouplerTableUpload = new Commands(ExeCmdOpenCouplerTableUpload, CanExeConnectCouplerTableUpload);
            CmdCouplerTableExport = new Commands(ExeCmdOpenCouplerTableExport, CanExeConnectCouplerTableExport);
            CmdCouplerTableImport = new Commands(ExeCmdOpenCouplerTableImport, CanExeConnectCouplerTableImport);
            CmdCouplerTableSave = new Commands(ExeCmdOpenCouplerTableSave, CanExeConnectCouplerTableSave);
        }
        public bool CanExeConnectCouplerLandingPage(object parameter)
        {
            return IsConnected;
        }
        public bool CanExeConnectCouplerTableDownload(object parameter)
        {
            return IsConnected;
        }
        public bool CanExeConnectCouplerTableUpload(object parameter)
        {
            return IsConnected;
        }
        public bool CanExeConnectCouplerTableExport(object parameter)
        {
            return IsConnected;
        }
        public bool CanExeConnectCouplerTableImport(object parameter)
        {
            return IsConnected;
        }
        public bool CanExeConnectCouplerTableSave(object parameter)
        {
            return IsConnected;
        }

        public void ExeCmdOpenCouplerLandingPage(object parameter)
        {
        }
        public void ExeCmdOpenCouplerTableDownload(object parameter)
        {
        }
        public void ExeCmdOpenCouplerTableUpload(object parameter)
        {
        }
        public void ExeCmdOpenCouplerTableExport(object parameter)
        {
        }
        public void ExeCmdOpenCouplerTableImport(object parameter)
        {
        }
        public void ExeCmdOpenCouplerTableSave(object parameter)
        {
        }



        /// <summary>
        /// Shares SendTelnetManually with ExeCmdTelnetSend, so both send the typed TelnetCmdText,
        /// wait, and disconnect after "q".
        /// </summary>
        public void ExeCmdSendByCR(object parameter)
        {
            SendTelnetManually();
        }

        /// <summary>
        /// Disabled in trip fine mode, like the other send, show-value and save predicates.
        /// </summary>
        public bool CanExeSendByCR(object parameter)
        {
            return IsConnected && IsTripFine == false;
        }

        /// <summary>
        /// Ends calibration for the selected manual. It sends four commands numbered
        /// ManualListSelected + 1 and shows WaitWindow after each; index 0 sends "gu1", "std1",
        /// "smn1" and "gv1" in that order. IsModeCalib is cleared first, so OpenCalibWizardWindow
        /// does not call this a second time and the calibration predicates change at once.
        /// </summary>
        private void StopCalibration()
        {
            IsModeCalib = false;

            TelnetSend("gu" + (ManualListSelected + 1).ToString());
            WaitWindow("IsBusy", true);
            TelnetSend("std" + (ManualListSelected + 1).ToString());
            WaitWindow("IsBusy", true);
            TelnetSend("smn" + (ManualListSelected + 1).ToString());
            WaitWindow("IsBusy", true);
            TelnetSend("gv" + (ManualListSelected + 1).ToString());
            WaitWindow("IsBusy", true);
        }


        /// <summary>
        /// Sets IsModeCalib before sending, so CanExeCmdWizardCalibStart turns the button off. It
        /// then sends "smc&lt;n&gt;" and "cm&lt;n&gt;" back to back, with only TelnetSend's 5 ms
        /// pause between them and no WaitWindow; index 2 sends "smc3" and "cm3".
        /// </summary>
        public void ExeCmdWizardCalibStart(object parameter)
        {
            try
            {
                IsModeCalib = true;
                TelnetSend("smc" + (ManualListSelected + 1).ToString());
                TelnetSend("cm" + (ManualListSelected + 1).ToString());

            }
            catch (Exception e)
            {
            }
        }

        public bool CanExeCmdWizardCalibStart(object parameter)
        {
            return IsConnected && !IsModeCalib;
        }


        /// <summary>
        /// Any name other than the empty string enables Save, and a null name counts as not empty.
        /// </summary>
        public bool CanExeCmdSaveNewDataset(object parameter)
        {
            if (IpDataList.NewDatasetName != "")
            {
                return true;
            }

            return false;
        }

        public bool CanExeCmdConnectTelnet(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Add is always enabled, also with an empty list; Save in the name dialog needs a name.
        /// </summary>
        public bool CanExeCmdIpAdd(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Remove needs a selected stored address; a negative IpListSelected disables it.
        /// </summary>
        public bool CanExeCmdIpRemove(object parameter)
        {
            if (IpDataList.IpListSelected >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes each open window whose title contains the text, so a wizard title with a manual
        /// name appended still matches the shorter title. Closing a dialog ends its ShowDialog
        /// call, and control returns to the method that opened it.
        /// </summary>
        public void CloseWindowByName(string name)
        {
            for (int i = 0; i < Application.Current.Windows.Count; i++)
            {
                if (Application.Current.Windows[i].Title.Contains(name))
                {
                    Application.Current.Windows[i].Close();
                }
            }
        }
        /// <summary>
        /// CurrentIp passes through IpAddressLeadingZeroRemoval before IPAddress.Parse. If parsing
        /// or adding throws, the catch swallows it, CloseWindowByName is skipped, and the name
        /// dialog stays open.
        /// </summary>
        public void ExeCmdSaveNewDataset(object parameter)
        {
            try
            {
                IPAddress NewIP = IPAddress.Parse(IpDataList.IpAddressLeadingZeroRemoval(IpDataList.CurrentIp));
                IpDataList.AddIpDataset(IpDataList.NewDatasetName, NewIP);

                CloseWindowByName("Name");
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Parses one received chunk. A reply split across two reads reaches this method in two
        /// calls, so each Contains test only sees text inside a single chunk. Only a banner whose
        /// closing '>' has not arrived yet is held back and joined to the next chunk. The checks
        /// are not exclusive: "reset master done" also contains "done", so it sets both
        /// IsResetReady and clears IsBusy.
        /// </summary>
        private void TcpDataParser(string data)
        {
            bool IsConnectMessage = false;

            // A held-back banner start is joined to this chunk and the hold is cleared, so text is
            // carried over only while the banner stays incomplete.
            data = _bannerStart + data;
            _bannerStart = "";

            if (data.Contains("Espressivo_"))
            {
                // The test looks for '>' after the first underscore. Without it, the whole text is
                // stored and the method returns, so nothing else in this chunk is acted on or
                // logged until the next chunk completes it.
                if (data.IndexOf('>', data.IndexOf('_')) == -1)
                {
                    _bannerStart = data;
                    return;
                }
                IsConnected = true;

                string TxtFirm;
                // The version is the text between the first '_' in the chunk and the next '>'; a
                // banner ending in "_5.25>" gives "5.25" and Firmware 5.25. The invariant culture
                // keeps '.' as the decimal separator whatever the system locale.
                TxtFirm = data.Substring(data.IndexOf('_') + 1);
                TxtFirm = TxtFirm.Substring(0, TxtFirm.IndexOf('>'));
                Firmware = Double.Parse(TxtFirm, CultureInfo.InvariantCulture);

                // 4.5 or newer counts as recent; CanExeCmdWizardManualDeleteAll requires it.
                if (Firmware >= 4.5)
                {
                    IsRecentFirmware = true;
                }
                else
                {
                    IsRecentFirmware = false;
                }


                IsConnectMessage = true;
            }

            if (data.Contains(".TXT written"))
            {
                _isSdHandleFinished = true;
            }


            if (data.Contains("reset master done"))
            {
                IsResetReady = true;
            }

            if (data.Contains("done"))
            {
                IsBusy = false;
            }

            // Puts each "Trigger:" and "channel:" entry on its own log line. Replace covers every
            // occurrence, and the edited text is only logged.
            if (data.Contains("Trigger:"))
            {
                data = data.Replace("Trigger:", "\nTrigger:");
            }

            if (data.Contains("channel:"))
            {
                data = data.Replace("channel:", "\nchannel:");
            }

            // Any '>' in a chunk is treated as a prompt. The page check runs later on the UI
            // thread through BeginInvoke, so it reads the page as it stands then. On the
            // calibration trip page it marks calibration finished and forces a requery of every
            // command's CanExecute.
            if (data.IndexOf('>') != -1)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (IsWizardVisible == EWIZARD.E_CALIB_TRIPPAGE)
                    {
                        IsCalibrationFinished = true;
                        CommandManager.InvalidateRequerySuggested();
                    }

                }));
            }

            TelnetAdd(data);

            // After the first complete banner, "gua" is sent once, after the banner itself has
            // been logged.
            if (IsConnectMessage)
            {
                if (bOneTimeSend == true)
                {
                    TelnetSend("gua");
                    bOneTimeSend = false;
                }
            }
        }

        /// <summary>
        /// Connects to IpDataList.CurrentIp on TCP port 25; Connect blocks for up to the 700 ms
        /// timeout.
        /// </summary>
        private void TryToConnect()
        {
            Connect(IpDataList.CurrentIp, 25);
        }


        /// <summary>
        /// Shared by the connection dialog and ResetManual. It connects, closes the connection
        /// dialog by title whether or not the attempt succeeded, pauses 200 ms, and then, if
        /// connected, sends "g$\n". Because TelnetSend appends "\0\n", the bytes sent are "g$", a
        /// line feed, a NUL and a line feed. Exceptions are swallowed, so a failed attempt only
        /// leaves IsConnected false.
        /// </summary>
        private void _Connect()
        {
            try
            {
                IsConnecting = true;
                TryToConnect();
                CloseWindowByName("Espressivo Connection");

                Thread.Sleep(200);
                if (IsConnected)
                {
                    TelnetSend("g$\n");
                }




            }
            catch (Exception e)
            {
            }
        }

        public void ExeCmdConnectTelnet(object parameter)
        {
            _Connect();
        }


        /// <summary>
        /// Opens the modal dialog titled "Name"; ExeCmdSaveNewDataset closes it by that title after
        /// a successful save.
        /// </summary>
        public void ExeCmdIpAdd(object parameter)
        {
            try
            {
                Window wind = new Window
                {
                    DataContext = this,
                    Title = "Name",
                    Content = new View.NewIpDataset(),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    FontSize = MainWindow.FontSize,
                    ResizeMode = ResizeMode.NoResize
                };
                wind.ShowDialog();
            }
            catch (Exception e)
            {
            }
        }

        public void ExeCmdIpRemove(object parameter)
        {
            try
            {
                IpDataList.RemoveIpDataset();
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// The button's Tag holds a signed step added to the main window's font size, so Tag "2"
        /// turns 14 into 16 and "-2" turns it back. A missing or non-numeric Tag throws and is
        /// swallowed, leaving the size unchanged. Dialogs copy MainWindow.FontSize when they are
        /// built, so dialogs already open keep their size.
        /// </summary>
        public void ExeCmdFontSize(object parameter)
        {
            try
            {
                Button button = (Button)parameter;

                MainWindow.FontSize = MainWindow.FontSize + int.Parse(button.Tag.ToString());
            }
            catch (Exception e)
            {
            }
        }

        public bool CanExeCmdFontSize(object parameter)
        {
            return true;
        }


        public bool CanExeCmdWizardNext(object parameter)
        {
            return IsConnected;
        }

        /// <summary>
        /// Back is off on the first page of the calibration and delete flows and while
        /// OpenCalibrationWizard is set. Elsewhere it also needs a link and no new-manual or
        /// calibration run in progress.
        /// </summary>
        public bool CanExeCmdWizardPreview(object parameter)
        {
            if (IsWizardVisible == EWIZARD.E_CALIB_STARTPAGE || IsWizardVisible == EWIZARD.E_DELETE_MAN_SELECTPAGE || OpenCalibrationWizard == true)
            {
                return false;
            }

            return IsConnected && !IsModeNewManual && !IsModeCalib;
        }

        /// <summary>
        /// Start stays off from the moment IsModeNewManual is set until StopNewManualWizard clears
        /// it.
        /// </summary>
        public bool CanExeCmdWizardStart(object parameter)
        {
            return IsConnected && !IsModeNewManual;
        }

        /// <summary>
        /// Reports true while connected with a new-manual or calibration run active, whatever the
        /// stored flag says; &amp;&amp; binds tighter than ||, so the test reads (connected and
        /// new-manual) or (connected and calib). Otherwise it returns the flag set by TcpDataParser
        /// or the Finish handler.
        /// </summary>
        public bool IsCalibrationFinished
        {
            get
            {
                if (IsConnected && IsModeNewManual || IsConnected == true && IsModeCalib == true)
                {
                    return true;
                }
                else
                {
                    return _isCalibFinished;
                }
            }
            set
            {
                _isCalibFinished = value;
                OnPropertyChanged("IsCalibrationFinished");
            }
        }

        /// <summary>
        /// Raises a change for IsCalibrationFinished on every requery, so bindings re-read the
        /// computed getter; it then applies the same test as that getter.
        /// </summary>
        public bool CanExeCmdWizardFinish(object parameter)
        {
            OnPropertyChanged("IsCalibrationFinished");
            if (IsConnected && IsModeNewManual || IsConnected == true && IsModeCalib == true)
            {
                return true;
            }

            return IsCalibrationFinished;
        }

        public bool CanExeCmdWizardAbort(object parameter)
        {
            return IsConnected;
        }

        /// <summary>
        /// Delete-all also needs firmware 4.5 or newer, as read from the banner.
        /// </summary>
        public bool CanExeCmdWizardManualDeleteAll(object parameter)
        {
            return IsConnected && IsRecentFirmware;
        }

        public bool CanExeCmdWizardManualDeleteSingle(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdWizardManualResetAll(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdWizardCalibSave(object parameter)
        {
            return IsConnected;
        }
        public bool CanExeCmdDynKopSaveOrgelCnf(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeLanguage(object parameter)
        {
            return true;
        }

        public bool CanExeCmdShowValue(object parameter)
        {
            return IsConnected && IsTripFine == false;
        }

        public bool CanExeCmdSettingsSpreadPlus(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdConfigSave(object parameter)
        {
            return IsConnected && IsTripFine == false;
        }

        public bool CanExeCmdTelnetSend(object parameter)
        {
            return IsConnected && IsTripFine == false;
        }


        public bool CanExeCmdSystemWriteMidiNote(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdTelnetDelete(object parameter)
        {
            return IsConnected;
        }


        public bool CanExeCmdSystemWriteHwMaster(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemReadShowAllValue(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemReadSwMaster(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemReadSwSlave(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemReadHwMaster(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemReadMasterDate(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSettingsSpreadMinus(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSettingsSpreadData(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemWriteFlashConfig(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemWriteFlashDelete(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemClearFlashConfigAll(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCmdSystemWriteMasterDate(object parameter)
        {
            return IsConnected;
        }

        /// <summary>
        /// Moves one page forward in each flow; pages with no forward step stay as they are. The
        /// log is hidden first, and only the selected page of the new-manual flow shows it again.
        /// </summary>
        public void ExeCmdWizardNext(object parameter)
        {
            IsTelnetOutputVisible = false;
            switch (IsWizardVisible)
            {
                case EWIZARD.E_NEW_MAN_SELECTPAGE:
                    IsWizardVisible = EWIZARD.E_NEW_MAN_SELECTED;
                    IsTelnetOutputVisible = true;

                    break;
                case EWIZARD.E_NEW_MAN_SELECTED:
                    break;
                case EWIZARD.E_NEW_MAN_CHECK:
                    break;

                case EWIZARD.E_DELETE_MAN_SELECTPAGE:
                    IsWizardVisible = EWIZARD.E_DELETE_MAN_SELECTED_DELETE_SINGLE;
                    break;
                case EWIZARD.E_DELETE_MAN_SELECTED_DELETE_SINGLE:
                    break;
                case EWIZARD.E_DELETE_MAN_DELETE_ALL:
                    break;

                case EWIZARD.E_CALIB_STARTPAGE:
                    IsWizardVisible = EWIZARD.E_CALIB_STARTED;
                    // Adds the selected manual name to the open calibration dialog's title through
                    // _WindCalibration, which OpenCalibWizardWindow assigns before showing that
                    // dialog.
                    _WindCalibration.Title = "Espressivo Wizard " + ManualList.ElementAt(ManualListSelected);
                    break;
                case EWIZARD.E_CALIB_STARTED:
                    break;
                case EWIZARD.E_CALIB_TRIPPAGE:
                    break;

            }
        }


        /// <summary>
        /// Steps back only from the new-manual selected page and the calibration started page; the
        /// log is hidden either way.
        /// </summary>
        public void ExeCmdWizardPreview(object parameter)
        {
            IsTelnetOutputVisible = false;
            switch (IsWizardVisible)
            {
                case EWIZARD.E_NEW_MAN_SELECTPAGE:
                    break;
                case EWIZARD.E_NEW_MAN_SELECTED:
                    IsWizardVisible = EWIZARD.E_NEW_MAN_SELECTPAGE;
                    break;
                case EWIZARD.E_NEW_MAN_CHECK:
                    break;

                case EWIZARD.E_DELETE_MAN_SELECTPAGE:
                    break;
                case EWIZARD.E_DELETE_MAN_SELECTED_DELETE_SINGLE:
                    break;
                case EWIZARD.E_DELETE_MAN_DELETE_ALL:
                    break;

                case EWIZARD.E_CALIB_STARTPAGE:
                    break;

                case EWIZARD.E_CALIB_STARTED:
                    IsWizardVisible = EWIZARD.E_CALIB_STARTPAGE;
                    break;
                case EWIZARD.E_CALIB_TRIPPAGE:
                    break;


            }
        }

        /// <summary>
        /// Set from outside; dialogs read its FontSize, ActualWidth and ActualHeight, so it must be
        /// assigned before any command opens a window.
        /// </summary>
        public MainWindow MainWindow { get; set; }
        /// <summary>
        /// Starts a new-manual run. For index 8, the "Piano" entry, it first sends "sf9l" and
        /// "sf10s". It then sends "smca" and "tb&lt;n&gt;1", each followed by WaitWindow, so index
        /// 0 sends "tb11".
        /// </summary>
        public void ExeCmdWizardStart(object parameter)
        {
            IsModeNewManual = true;

            if (ManualListSelected == 8)
            {
                TelnetSend("sf" + (ManualListSelected + 1).ToString() + "l");
                TelnetSend("sf" + (ManualListSelected + 2).ToString() + "s");
            }

            TelnetSend("smca");
            WaitWindow("IsBusy", true);
            TelnetSend("tb" + (ManualListSelected + 1).ToString() + "1");
            WaitWindow("IsBusy", true);
        }

        /// <summary>
        /// Delete-all takes two steps. On the delete select page it moves to the confirmation page.
        /// Pressed there, it sets DeleteAllAndReset and closes the wizard, and
        /// ExeCmdSetupManualDelete sends the commands after its ShowDialog returns. On the
        /// calibration started page it only shows the log.
        /// </summary>
        public void ExeCmdWizardManualDeleteAll(object parameter)
        {
            IsTelnetOutputVisible = false;
            switch (IsWizardVisible)
            {
                case EWIZARD.E_NEW_MAN_SELECTPAGE:
                    break;
                case EWIZARD.E_NEW_MAN_SELECTED:
                    break;
                case EWIZARD.E_NEW_MAN_CHECK:
                    break;

                case EWIZARD.E_DELETE_MAN_SELECTPAGE:
                    IsWizardVisible = EWIZARD.E_DELETE_MAN_DELETE_ALL;
                    break;
                case EWIZARD.E_DELETE_MAN_SELECTED_DELETE_SINGLE:
                    break;
                case EWIZARD.E_DELETE_MAN_DELETE_ALL:
                    DeleteAllAndReset = true;
                    CloseWindowByName("Espressivo Wizard");
                    break;


                case EWIZARD.E_CALIB_STARTPAGE:
                    break;
                case EWIZARD.E_CALIB_STARTED:
                    IsTelnetOutputVisible = true;
                    break;
                case EWIZARD.E_CALIB_TRIPPAGE:
                    break;

            }
        }

        public void ExeCmdDynKopSaveOrgelCnf(object parameter)
        {
            TelnetSend("sco");
        }


        /// <summary>
        /// Closing returns control to the opener, which still runs its own cleanup, such as
        /// StopNewManualWizard while IsModeNewManual is set or StopCalibration while IsModeCalib is
        /// set.
        /// </summary>
        public void ExeCmdWizardAbort(object parameter)
        {
            CloseWindowByName("Espressivo Wizard");
        }

        /// <summary>
        /// Shows a borderless modal window holding UC_Waiting, which receives this view model, the
        /// name of a bool property and the inverted flag. ShowDialog blocks the caller, so the next
        /// command in a sequence goes out only after this window closes.
        /// </summary>
        private void WaitWindow(string strBoolName, bool IsInverted)
        {
            Window wind = new Window
            {
                DataContext = this,
                Title = "Wait",
                Content = new UC_Waiting(this, strBoolName, IsInverted),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                FontSize = MainWindow.FontSize,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None

            };
            wind.ShowDialog();
        }
        /// <summary>
        /// Clears IsModeNewManual first, so the check ExeCmdSetupManualNew makes after the wizard
        /// closes does not run this a second time. It then sends "ts" and "smna", with a wait after
        /// each.
        /// </summary>
        private void StopNewManualWizard()
        {
            IsModeNewManual = false;
            TelnetSend("ts");
            WaitWindow("IsBusy", true);

            TelnetSend("smna");
            WaitWindow("IsBusy", true);

        }

        /// <summary>
        /// Set by Finish on the new-manual check page. ExeCmdSetupManualNew reads it after the
        /// wizard closes to save, reset and open the calibration wizard, and while it is set, Back
        /// is disabled.
        /// </summary>
        public bool OpenCalibrationWizard { get; set; }
        /// <summary>
        /// OpenCalibrationWizard is cleared on each call, so only the check page leaves it set.
        /// New-manual selected goes to the check page. The check page stops the run and closes the
        /// wizard with calibration requested. Calibration started goes to the trip page and stops
        /// calibration. The trip page saves and closes.
        /// </summary>
        public void ExeCmdWizardFinish(object parameter)
        {
            OpenCalibrationWizard = false;
            switch (IsWizardVisible)
            {
                case EWIZARD.E_NEW_MAN_SELECTPAGE:
                    break;
                case EWIZARD.E_NEW_MAN_SELECTED:
                    IsWizardVisible = EWIZARD.E_NEW_MAN_CHECK;
                    IsTelnetOutputVisible = true;
                    break;
                case EWIZARD.E_NEW_MAN_CHECK:
                    StopNewManualWizard();
                    OpenCalibrationWizard = true;
                    CloseWindowByName("Espressivo Wizard");
                    Thread.Sleep(50);
                    break;

                case EWIZARD.E_DELETE_MAN_SELECTPAGE:
                    break;
                case EWIZARD.E_DELETE_MAN_SELECTED_DELETE_SINGLE:
                    break;
                case EWIZARD.E_DELETE_MAN_DELETE_ALL:
                    break;

                case EWIZARD.E_CALIB_STARTPAGE:
                    break;
                case EWIZARD.E_CALIB_STARTED:
                    IsWizardVisible = EWIZARD.E_CALIB_TRIPPAGE;
                    IsTelnetOutputVisible = true;
                    // Stored before StopCalibration clears IsModeCalib; once it is cleared, the
                    // getter falls back to this stored true, so Finish stays enabled.
                    IsCalibrationFinished = true;
                    StopCalibration();
                    break;

                case EWIZARD.E_CALIB_TRIPPAGE:
                    // SaveConfig is not awaited, but it runs its two sends and its WaitWindow
                    // synchronously up to its first await, so the wizard closes only after those
                    // finish.
                    _ = SaveConfig();
                    CloseWindowByName("Espressivo Wizard");
                    break;


                default:
                    break;
            }
        }

        /// <summary>
        /// Hand-off between the delete wizard and ExeCmdSetupManualDelete; it is cleared when that
        /// wizard opens and again once the delete-all has been sent.
        /// </summary>
        public bool DeleteAllAndReset {
            get; 
            set; 
        }

        public void ExeCmdWizardManualResetAll(object parameter)
        {
        }

        /// <summary>
        /// Sends "fc&lt;n&gt;" and then "df&lt;n&gt;" for the selected manual, with a wait after
        /// each, then runs ResetManual. That disconnects, shows the countdown and may reconnect,
        /// all before the wizard is closed here.
        /// </summary>
        public void ExeCmdWizardManualDeleteSingle(object parameter)
        {
            TelnetSend("fc" + (ManualListSelected + 1).ToString());
            WaitWindow("IsBusy", true);
            TelnetSend("df" + (ManualListSelected + 1).ToString());
            WaitWindow("IsBusy", true);
            ResetManual(null);
            CloseWindowByName("Espressivo Wizard");
        }

        public void ExeCmdWizardCalibSave(object parameter)
        {
        }

        /// <summary>
        /// Switches nothing itself; it only shows a restart notice in the current Language, German
        /// or English, and shows nothing for any other value.
        /// </summary>
        public void ExeCmdLanguage(object parameter)
        {
            switch (Language)
            {
                case ELANGUAGES.E_GERMAN:
                    MessageBox.Show("Sprache geändert. Bitte starten Sie die Anwendung neu.", "Sprachauswahl", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.No);
                    break;
                case ELANGUAGES.E_ENGLISH:
                    MessageBox.Show("Language changed. Please restart the Application.", "Set language", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.No);
                    break;
            }
        }

        /// <summary>
        /// Steps the value up with a ceiling of 99 and formats it with two digits, so "07" becomes
        /// "08" and "99" stays "99". The setter only keeps integer text, so Parse succeeds; a typed
        /// "150" becomes 99.
        /// </summary>
        public void ExeCmdSettingsSpreadPlus(object parameter)
        {
            int val = int.Parse(ShiftSpreadText);
            val++;
            if (val > 99)
            {
                val = 99;
            }
            ShiftSpreadText = val.ToString("D2");
        }

        /// <summary>
        /// Steps down with a floor of 0, so "00" stays "00" and a typed negative number becomes
        /// "00".
        /// </summary>
        public void ExeCmdSettingsSpreadMinus(object parameter)
        {
            int val = int.Parse(ShiftSpreadText);
            val--;
            if (val < 0)
            {
                val = 0;
            }
            ShiftSpreadText = val.ToString("D2");
        }

        /// <summary>
        /// Sends "smn&lt;n&gt;" at once, then the spread and debounce from worker tasks after 250
        /// ms and 500 ms, each as at least two digits. Index 0 with spread 5 and debounce 50 gives
        /// "ss105" and "sx150", and a debounce of 150 gives three digits. Both values are parsed
        /// before the tasks start, so edits made during the delay are not picked up.
        /// </summary>
        public void ExeCmdSettingsSpreadData(object parameter)
        {
            TelnetSend("smn" + (ManualListSelected + 1).ToString());

            int valSpread = int.Parse(ShiftSpreadText);
            int valDeb = int.Parse(DebounceText);

            Task.Run(() =>
            {
                Thread.Sleep(250);
                TelnetSend("ss" + (ManualListSelected + 1).ToString() + valSpread.ToString("D2"));
            });

            Task.Run(() =>
            {
                Thread.Sleep(500);
                TelnetSend("sx" + (ManualListSelected + 1).ToString() + valDeb.ToString("D2"));
            });

        }

        /// <summary>
        /// Sends only "fw&lt;n&gt;"; SaveConfig sends the same command followed by "sc&lt;n&gt;"
        /// and waits.
        /// </summary>
        public void ExeCmdSystemWriteFlashConfig(object parameter)
        {
            TelnetSend("fw" + (ManualListSelected + 1).ToString());
        }

        public void ExeCmdSystemWriteFlashDelete(object parameter)
        {
            TelnetSend("fc" + (ManualListSelected + 1).ToString());
        }

        public void ExeCmdSystemClearFlashConfigAll(object parameter)
        {
            TelnetSend("cfa");
        }

        /// <summary>
        /// Sends the local date as "sd" plus day, month and year minus 2000, two digits each and
        /// separated by dots. After 500 ms a worker task sends the time as "sz" plus hour and
        /// minute; hour 9 and minute 5 give "sz09:05".
        /// </summary>
        public void ExeCmdSystemWriteMasterDate(object parameter)
        {
            DateTime now = DateTime.Now;
            string strTime = now.Hour.ToString("D2") + ":" + now.Minute.ToString("D2");

            string strDate = now.Day.ToString("D2") + "." + now.Month.ToString("D2") + "." + (now.Year - 2000).ToString("D2");
            TelnetSend("sd" + strDate);

            Task.Run(() =>
            {
                Thread.Sleep(500);
                TelnetSend("sz" + strTime);
            });
        }

        /// <summary>
        /// MidiNoteText is already clamped to 0-127 by its setter, so index 1 with note 36 sends
        /// "sn236".
        /// </summary>
        public void ExeCmdSystemWriteMidiNote(object parameter)
        {
            TelnetSend("sn" + (ManualListSelected + 1).ToString() + MidiNoteText);
        }

        public void ExeCmdSystemWriteHwMaster(object parameter)
        {
            TelnetSend("sh" + HwList.ElementAt(HwListSelected));
        }

        public void ExeCmdSystemReadShowAllValue(object parameter)
        {
            TelnetSend("gva");
        }

        public void ExeCmdSystemReadSwMaster(object parameter)
        {
            TelnetSend("gsm");
        }

        public void ExeCmdSystemReadSwSlave(object parameter)
        {
            TelnetSend("gss11");
        }

        public void ExeCmdSystemReadHwMaster(object parameter)
        {
            TelnetSend("gh");
        }

        public void ExeCmdSystemReadMasterDate(object parameter)
        {
            TelnetSend("gd");
        }

        public void ExeCmdShowValue(object parameter)
        {
            TelnetSend("gv" + (ManualListSelected + 1).ToString());
        }

        /// <summary>
        /// Polls in 1 ms steps until TcpDataParser reports ".TXT written" or the token is
        /// cancelled. A token cancelled before the start only adds a console line, and the loop
        /// then exits at once.
        /// </summary>
        private void WaitForSdHandle(CancellationToken ct)
        {
            if (ct.IsCancellationRequested == true)
            {
                Console.WriteLine("Task was cancelled before it got started.");
            }

            while (_isSdHandleFinished == false && ct.IsCancellationRequested == false)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// The returned task ends with the SD confirmation or after the 3 s wait.
        /// ExeCmdSetupManualNew awaits it before the reset; the other callers resume at the first
        /// await.
        /// </summary>
        private async Task SaveConfig()
        {
            // Cleared before the sends, so a confirmation left over from an earlier save is not
            // taken for this one.
            _isSdHandleFinished = false;

            TelnetSend("fw" + (ManualListSelected + 1).ToString());
            TelnetSend("sc" + (ManualListSelected + 1).ToString());

            WaitWindow("IsBusy", true);

            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            var task = Task.Run(() => WaitForSdHandle(ct), ct);

            try
            {
                // Whichever finishes first ends the wait. After 3000 ms without confirmation, the
                // cancel stops the polling task so it does not spin on.
                await Task.WhenAny(task, Task.Delay(3000));
                tokenSource.Cancel();
            }
            catch (OperationCanceledException e)
            {
                Console.WriteLine($"\n{nameof(OperationCanceledException)} thrown\n");
            }

        }

        public void ExeCmdConfigSave(object parameter)
        {
            _ = SaveConfig();
        }

        /// <summary>
        /// Sends the typed text and waits. When the text is exactly "q", Disconnect(false) follows,
        /// which sends its own "q" and then closes the link.
        /// </summary>
        private void SendTelnetManually()
        {
            TelnetSend(TelnetCmdText);
            WaitWindow("IsBusy", true);

            if (TelnetCmdText == "q")
            {
                Disconnect(false);
            }
        }
        public void ExeCmdTelnetSend(object parameter)
        {
            SendTelnetManually();

        }

        public void ExeCmdTelnetDelete(object parameter)
        {
            TelnetPrompt = "";
        }

        /// <summary>
        /// Shows the new-manual wizard modally and carries on after it closes. A run still active
        /// is stopped. If Finish asked for calibration, the method awaits SaveConfig, resets the
        /// device and, once reconnected, opens the calibration wizard. It is async void so it can
        /// await SaveConfig, and WPF resumes it on the UI thread.
        /// </summary>
        public async void ExeCmdSetupManualNew(object parameter)
        {
            IsWizardVisible = EWIZARD.E_NEW_MAN_SELECTPAGE;
            IsTelnetOutputVisible = false;
            TelnetPrompt = "";
            IsCalibrationFinished = false;

            Window wind = new Window
            {
                DataContext = this,
                Title = "Espressivo Wizard",
                Content = new View.Manual_Wizard(),
                Width = MainWindow.ActualWidth * 0.7,
                Height = MainWindow.ActualHeight * 0.7,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                FontSize = MainWindow.FontSize,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
            };
            wind.ShowDialog();

            if (IsModeNewManual == true)
            {
                StopNewManualWizard();
            }

            if (OpenCalibrationWizard == true)
            {
                await SaveConfig();
                ExeCmdReset(null);
                // Blocks the UI thread for one second after the reset's reconnect attempt, before
                // IsConnected decides whether the calibration wizard opens.
                Thread.Sleep(1000);

                if (IsConnected == true)
                {
                    OpenCalibWizardWindow(EWIZARD.E_CALIB_STARTPAGE, true);
                    OpenCalibrationWizard = false;
                }

            }

        }

        /// <summary>
        /// Opens the delete wizard. After it closes, a pending delete-all sends "mrs", waits,
        /// clears the flag and resets the device, which disconnects and then reconnects if the
        /// countdown reports it finished.
        /// </summary>
        public void ExeCmdSetupManualDelete(object parameter)
        {
            IsWizardVisible = EWIZARD.E_DELETE_MAN_SELECTPAGE;
            IsTelnetOutputVisible = false;
            DeleteAllAndReset = false;
            IsCalibrationFinished = false;

            Window wind = new Window
            {
                DataContext = this,
                Title = "Espressivo Wizard",
                Content = new View.Manual_Wizard(),
                Width = MainWindow.ActualWidth * 0.7,
                Height = MainWindow.ActualHeight * 0.7,
                FontSize = MainWindow.FontSize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None
            };
            wind.ShowDialog();

            if (DeleteAllAndReset == true)
            {
                TelnetSend("mrs");
                WaitWindow("IsBusy", true);
                DeleteAllAndReset = false;

                ResetManual(null);
            }
        }

        /// <summary>
        /// Title text for the calibration dialog; it has no change notification and is read once
        /// when the window is built.
        /// </summary>
        public string WizardWindowText { get; set; }
        /// <summary>
        /// Resets the wizard state and the log, then shows the calibration dialog modally, keeping
        /// it in _WindCalibration. The title names the manual only when the new-manual flow opens
        /// it. If calibration is still running when the dialog closes, for example after Abort,
        /// StopCalibration runs here.
        /// </summary>
        private void OpenCalibWizardWindow(EWIZARD page, bool IsOpenedByWizard)
        {
            IsWizardVisible = page;
            IsTelnetOutputVisible = false;
            IsCalibrationFinished = false;
            TelnetPrompt = "";

            if (IsOpenedByWizard == true)
            {
                WizardWindowText = "Espressivo Wizard " + ManualList.ElementAt(ManualListSelected);
            }
            else
            { 
                WizardWindowText = "Espressivo Wizard";
            }

       

            _WindCalibration = new Window
            {
                DataContext = this,
                Title = WizardWindowText,
                Content = new Calibration_Wizard(),
                Width = MainWindow.ActualWidth * 0.5,
                Height = MainWindow.ActualHeight * 0.5,
                FontSize = MainWindow.FontSize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None
                    
            };
            _WindCalibration.ShowDialog();

            if (IsModeCalib == true)
            {
                StopCalibration();
            }
        }

        public void ExeCmdCalibStart(object parameter)
        {
            OpenCalibWizardWindow(EWIZARD.E_CALIB_STARTPAGE, false);
        }

        public void ExeCmdCalibStop(object parameter)
        {

        }

        /// <summary>
        /// Sends "tu" with the 1-based manual number, such as "tu1", with no wait afterwards;
        /// ExeCmdTripLonger does the same with "td".
        /// </summary>
        public void ExeCmdTripShorter(object parameter)
        {
            TelnetSend("tu" + (ManualListSelected + 1).ToString());
        }

        public void ExeCmdTripLonger(object parameter)
        {
            TelnetSend("td" + (ManualListSelected + 1).ToString());
        }


        /// <summary>
        /// Sets IsTripFine first, which turns off the send, show-value, save and reset commands. It
        /// then sends "smna" and "tab" with a wait after each. Stopping sends "tas" with no wait,
        /// and Disconnect also sends it if fine mode is still on.
        /// </summary>
        public void ExeCmdTripFineStart(object parameter)
        {
            IsTripFine = true;
            TelnetSend("smna");
            WaitWindow("IsBusy", true);
            TelnetSend("tab");
            WaitWindow("IsBusy", true);
        }

        public void ExeCmdTripFineStop(object parameter)
        {
            IsTripFine = false;
            TelnetSend("tas");
        }
        /// <summary>
        /// The button's Tag must be a string holding a 1-based coupler number, which indexes
        /// Coupler one lower: Tag "3" sends "sv3" followed by Coupler[2].
        /// </summary>
        public void ExeCmdDynKop(object parameter)
        {
            int iTag = int.Parse((string)(((Button)parameter).Tag));

            TelnetSend("sv" + iTag.ToString() + Coupler[iTag-1]);
        }

        public string TelnetCmdText
        {
            get { return _telnetCmdText; }
            set
            {
                _telnetCmdText = value;
                OnPropertyChanged("TelnetCmdText");
            }
        }

        private string _telnetCmdText;
        private string _MidiTxt;
        /// <summary>
        /// Reads "36" until set. The setter clamps parsed numbers to 0-127 and stores the
        /// normalised text: "200" becomes "127", "007" becomes "7", and non-numeric text falls back
        /// to "36".
        /// </summary>
        public string MidiNoteText
        {
            get
            {
                if (_MidiTxt == null)
                {
                    _MidiTxt = "36";
                }
                return _MidiTxt;
            }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    if (val > 127)
                    {
                        val = 127;
                    }
                    else if( val < 0)
                    {
                        val = 0;
                    }
                    _MidiTxt = val.ToString();
                }
                else
                {
                    _MidiTxt = "36";
                }
                OnPropertyChanged("MidiNoteText");
            }
        }

        /// <summary>
        /// Read by several CanExe predicates. It is set by trip fine start and stop and cleared by
        /// Disconnect after that sends "tas".
        /// </summary>
        public bool IsTripFine
        {
            get { return _isTripFineMode; }

            set
            {
                _isTripFineMode = value;
                OnPropertyChanged("IsTripFine");
            }

        }

        private string _debTxt;
        /// <summary>
        /// Reads "50" until set. Unlike MidiNoteText, any text that parses as an integer is stored
        /// exactly as typed with no range check, and any other text falls back to "50".
        /// </summary>
        public string DebounceText
        {
            get
            {
                if (_debTxt == null)
                {
                    _debTxt = "50";
                }
                return _debTxt;
            }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    _debTxt = value;
                }
                else
                {
                    _debTxt = "50";
                }
                OnPropertyChanged("DebounceText");
            }
        }
        /// <summary>
        /// Indexed by ExeCmdDynKop at the button's Tag minus one.
        /// </summary>
        public SampleCollection<string> Coupler { get; set; }
        private string _shiftSpreadTxt;
        /// <summary>
        /// Reads "00" until set. Integer text is stored as typed, so "5" stays "5" until Plus or
        /// Minus reformats it to "06" or "04"; any other text falls back to "00".
        /// </summary>
        public string ShiftSpreadText
        {
            get
            {
                if (_shiftSpreadTxt == null)
                {
                    _shiftSpreadTxt = "00";
                }
                return _shiftSpreadTxt;
            }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    _shiftSpreadTxt = value;
                }
                else
                {
                    _shiftSpreadTxt = "00";
                }
                OnPropertyChanged("ShiftSpreadText");
            }
        }



        /// <summary>
        /// Loads the interfaces that are up into a fresh NetAdapterBox, then shows the connection
        /// dialog modally; _Connect closes that dialog by its title after each connect attempt.
        /// </summary>
        public void ExeCmdConnect(object parameter)
        {
            _NetworkAdapter = new NetAdapterBox();
            FindNetworkAdapter();

            Window wind = new Window
            {
                DataContext = this,
                Title = "Espressivo Connection",
                Content = new Login_View_UC(),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                FontSize = MainWindow.FontSize,
                ResizeMode = ResizeMode.NoResize
            };
            wind.ShowDialog();

            Thread.Sleep(100);

        }

        /// <summary>
        /// Every received chunk and every sent command is appended with a newline. The text keeps
        /// growing until TelnetDelete or a wizard clears it. The receive thread and the UI thread
        /// both append, so each append holds a lock.
        /// </summary>
        private void TelnetAdd(string text)
        {
            lock (_telnetLock)
            {
                TelnetPrompt = TelnetPrompt + text + "\n";
            }
        }

        /// <summary>
        /// The command is echoed to TelnetPrompt even when it is not sent. Encoding.ASCII turns any
        /// non-ASCII character into '?'. Each command ends with "\0\n", and the 5 ms pause spaces
        /// out consecutive commands. IsBusy is raised before the write, so a wait ends on the
        /// "done" of this command. A write on a dropped link is lost and clears IsBusy again.
        /// </summary>
        private void TelnetSend(string data)
        {
            TelnetAdd(data);

            if (_tcpClient.Connected)
            {
                IsBusy = true;
                data += "\0\n";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                try
                {
                    _netStream.Write(buffer, 0, buffer.Length);
                }
                catch (System.IO.IOException)
                {
                    IsBusy = false;
                }
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Clears IsConnected first, so the predicates turn off. The token is cancelled before the
        /// stream and socket close, so when the blocked Read in RxData fails, the loop sees the
        /// cancellation and exits. The method then waits in 1 ms steps until the receive task has
        /// completed, then disposes it. Exceptions are swallowed.
        /// </summary>
        private void CancelConnection()
        {
            try
            {
                IsConnected = false;
                IsConnecting = false;

                if (CTS != null)
                {
                    CTS.Cancel();
                }

                if (_netStream != null)
                {
                    _netStream.Close();
                }

                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                }

                if (_taskRx != null)
                {
                    while (!_taskRx.IsCompleted)
                    {
                        Thread.Sleep(1);
                    }
                    _taskRx.Dispose();
                }
            }
            catch (Exception e)
            {

            }
        }




        /// <summary>
        /// A normal disconnect leaves trip fine mode with "tas" and sends "q", with short pauses,
        /// before closing; a forced one, as used by ResetManual after "rm", skips both. When the
        /// client no longer reports Connected, cleanup still runs if a CTS exists, and with no
        /// client at all it always runs.
        /// </summary>
        public void Disconnect(bool IsForcedReset)
        {
            try
            {
                if (_tcpClient != null)
                {
                    if (_tcpClient.Connected)
                    {
                        if (IsForcedReset == false)
                        {
                            if (IsTripFine == true)
                            {
                                TelnetSend("tas");
                                Thread.Sleep(50);
                                IsTripFine = false;
                            }
                            TelnetSend("q");

                            Thread.Sleep(100);
                        }
                        CancelConnection();
                    } else if (CTS != null)
                    {
                        CancelConnection();
                    }
                }
                else
                {
                    CancelConnection();
                }
            }
            catch (Exception e)
            {
                // If a send or the cleanup throws, the receive token is still cancelled, so the
                // loop is told to stop.
                if (CTS != null)
                {
                    CTS.Cancel();
                }
            }
        }

        public void ExeCmdDisconnect(object parameter)
        {
            Disconnect(false);
        }

        /// <summary>
        /// Shows the countdown view with the text and start value in a grey, borderless modal
        /// window; ResetManual checks CountdownFinished after it closes.
        /// </summary>
        private void WindowCountdown(string strCountdownText, int iCountdown)
        {
            SolidColorBrush mySolidColorBrush = new SolidColorBrush();
            mySolidColorBrush.Color = System.Windows.Media.Color.FromRgb(200, 200, 200);

            Window wind = new Window
            {
                DataContext = this,
                Title = "Countdown",
                Content = new Countdown_View(this, strCountdownText, iCountdown),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                FontSize = MainWindow.FontSize,
                ResizeMode = ResizeMode.NoResize,
                Background = mySolidColorBrush,
                WindowStyle = WindowStyle.None
            };
            wind.ShowDialog();
        }



        /// <summary>
        /// Polls the named bool property by reflection every 1 ms on a worker task, racing it
        /// against delay ms, and then cancels the poll. With IsInverted true the loop runs while
        /// the property reads false; with it false, the loop runs while the property reads true. It
        /// is async void, so callers can neither await it nor learn which side finished.
        /// </summary>
        public async void BackgroundWaiter(string WaitForVal, MainViewModel Vm, int delay, bool IsInverted)
        {
            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            bool check = (bool)Vm.GetType().GetProperty(WaitForVal).GetValue(Vm);
            if (IsInverted == false)
            {
                check = !check;
            }

            var task = Task.Run(() =>
            {
                try
                {
                    while (!ct.IsCancellationRequested ^ check)
                    {
                        Thread.Sleep(1);
                        if (IsInverted == true)
                        {
                            check = (bool)Vm.GetType().GetProperty(WaitForVal).GetValue(Vm);
                        }
                        else
                        {
                            check = !(bool)Vm.GetType().GetProperty(WaitForVal).GetValue(Vm);
                        }
                    }
                    // The exception is caught inside the same lambda, so the polling task itself
                    // never ends faulted.
                    throw new OperationCanceledException();
                }
                catch (Exception e)
                {

                }
            }
            , ct);

            await Task.WhenAny(task, Task.Delay(delay));
            tokenSource.Cancel();
        }

        /// <summary>
        /// Sends "rm", waits, and drops the link without the "q" goodbye. It shows a countdown
        /// starting at 8 and reconnects through _Connect only when CountdownFinished is true after
        /// that window closes.
        /// </summary>
        private void ResetManual(object parameter)
        {
            TelnetSend("rm");

            WaitWindow("IsBusy", true);

            // Cleared here for the predicates; Disconnect checks the client's own Connected state,
            // not this flag.
            IsConnected = false;
            Disconnect(true);

            WindowCountdown("Restart in...", 8);
            if (CountdownFinished == true)
            {
                _Connect();
            }
        }
        public void ExeCmdReset(object parameter)
        {
            ResetManual(parameter);
        }


        public bool CanExeSetupManualNew(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeSetupManualDelete(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCalibStart(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeCalibStop(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeDynKop(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeTripShorter(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeTripLonger(object parameter)
        {
            return IsConnected;
        }

        public bool CanExeTripFineStart(object parameter)
        {
            return IsConnected && IsTripFine == false;
        }

        public bool CanExeTripFineStop(object parameter)
        {
            return IsConnected && IsTripFine == true;
        }

        /// <summary>
        /// Reset is off in trip fine mode, so fine mode must be stopped before a reset.
        /// </summary>
        public bool CanExeReset(object parameter)
        {
            return IsConnected && IsTripFine == false;
        }

        /// <summary>
        /// Connect is offered only while no link is up; most other commands need the opposite.
        /// </summary>
        public bool CanExeConnect(object parameter)
        {
            return IsConnected == false;
        }

        public bool CanExeDisconnect(object parameter)
        {
            return IsConnected;
        }

        /// <summary>
        /// The full log text. Each append replaces the whole string and raises a change, so the
        /// bound view re-reads the entire log.
        /// </summary>
        public string TelnetPrompt
        {
            get { return _telnetPrompt; }

            set
            {
                _telnetPrompt = value;
                OnPropertyChanged("TelnetPrompt");
            }

        }

        private string _telnetPrompt;



        /// <summary>
        /// Holds the stored addresses, the selected entry, CurrentIp used by TryToConnect and
        /// ExeCmdSaveNewDataset, and NewDatasetName from the name dialog.
        /// </summary>
        public IpData IpDataList { get; set; }



        public string CountdownText { get; set; }
        public int CountdownMaxValue { get; set; }

        /// <summary>
        /// ResetManual reads it after the countdown window closes; nothing in this class assigns
        /// it.
        /// </summary>
        public bool CountdownFinished { get; set; }

        int iCountdownValue = 0;
        /// <summary>
        /// Setting it also updates Countdown as text, so 5 makes Countdown "5".
        /// </summary>
        public int CountdownValue
        {
            get { return iCountdownValue; }
            set
            {
                iCountdownValue = value;
                Countdown = iCountdownValue.ToString();

                OnPropertyChanged("CountdownValue");
            }
        }

        private string _countdown;
        /// <summary>
        /// Reads "15" until it is first set.
        /// </summary>
        public string Countdown
        {
            get
            {
                if (_countdown == null)
                {
                    _countdown = "15";
                    return _countdown;
                }
                return _countdown;
            }
            set
            {
                _countdown = value;
                OnPropertyChanged("Countdown");
            }
        }

        public ObservableCollection<string> ManualList { get; set; }
        public ObservableCollection<string> HwList { get; set; }
        bool _isConnecting;
        /// <summary>
        /// True only while _Connect's attempt runs; Connect clears it on both outcomes.
        /// </summary>
        public bool IsConnecting
        {
            get { return _isConnecting; }
            set
            {
                _isConnecting = value;
                OnPropertyChanged("IsConnecting");
            }
        }

        int _funcListSelected;
        /// <summary>
        /// The setter switches FunctionVisible through SetFunctionVisible before raising its own
        /// change, so index 2, "System", gives (EFUNCTION)2.
        /// </summary>
        public int FunctionListSelected
        {
            get { return _funcListSelected; }
            set
            {
                _funcListSelected = value;
                SetFunctionVisible(_funcListSelected);
                OnPropertyChanged("FunctionListSelected");
            }
        }

        private EFUNCTION _funcVis = EFUNCTION.E_UC_SETUP;
        private void SetFunctionVisible(int no)
        {
            FunctionVisible = (EFUNCTION)no;
        }
        public EFUNCTION FunctionVisible
        {
            get { return _funcVis; }
            set
            {
                _funcVis = value;
                OnPropertyChanged("FunctionVisible");
            }
        }
        public ObservableCollection<string> FunctionList { get; set; }

        int _manListSelected;
        /// <summary>
        /// Zero-based index into ManualList; commands send it plus one, so "Manual 1" is 1 and
        /// "Piano" is 9.
        /// </summary>
        public int ManualListSelected
        {
            get { return _manListSelected; }
            set
            {
                _manListSelected = value;
                OnPropertyChanged("ManualListSelected");
            }
        }
        public int HwListSelected { get; set; }

        public ELANGUAGES Language
        {
            get { return _language; }
            set
            {
                _language = value;
                OnPropertyChanged("Language");
            }
        }

        /// <summary>
        /// Written from the receive task as well as the UI thread, and PropertyChanged is raised on
        /// whichever thread sets it.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Set true by Connect and by each complete banner, and false by CancelConnection and
        /// ResetManual; most CanExe predicates read it.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        public bool IsRecentFirmware
        {
            get { return IsRecentFw; }
            set
            {
                IsRecentFw = value;
                OnPropertyChanged("IsRecentFirmware");
            }
        }

        public bool IsResetReady
        {
            get { return _IsResetReady; }
            set
            {
                _IsResetReady = value;
                OnPropertyChanged("IsResetReady");
            }
        }

        bool _IsResetReady;
        public bool IsModeSetup
        {
            get { return _isModeSetup; }
            set
            {
                _isModeSetup = value;
                OnPropertyChanged("IsModeSetup");
            }
        }

        public bool IsModeCalib
        {
            get { return _isModeCalib; }
            set
            {
                _isModeCalib = value;
                OnPropertyChanged("IsModeCalib");
            }
        }

        public bool IsModeNewManual
        {
            get { return _isNewManualMode; }
            set
            {
                _isNewManualMode = value;
                OnPropertyChanged("IsModeNewManual");
            }
        }
        public EWIZARD IsWizardVisible
        {
            get { return _isWizardVisible; }
            set
            {
                _isWizardVisible = value;
                OnPropertyChanged("IsWizardVisible");
            }
        }
        public bool IsTelnetOutputVisible
        {
            get { return _isTelnetVisible; }
            set
            {
                _isTelnetVisible = value;
                OnPropertyChanged("IsTelnetOutputVisible");
            }
        }
        /// <summary>
        /// Version parsed from the banner, 0.0 until one arrives; it has no change notification.
        /// </summary>
        public double Firmware { get; set; }

        /// <summary>
        /// Starts disconnected, with German as the language and the wizard on the calibration start
        /// page. The backing fields for wizard page, log visibility and fine mode are set directly,
        /// so no change events fire for them.
        /// </summary>
        public MainViewModel()
        {
            IsConnected = false;
            IsConnecting = false;
            IsModeCalib = false;
            IsModeSetup = false;
            IsRecentFirmware = false;
            Language = ELANGUAGES.E_GERMAN;
            _isWizardVisible = EWIZARD.E_CALIB_STARTPAGE;
            _isTelnetVisible = false;
            _isTripFineMode = false;
            Firmware = 0.0;

            InitCmd();
            ManualList = new ObservableCollection<string>();
            // Nine entries whose positions become the 1-based numbers in sent commands; index 8 is
            // special-cased in ExeCmdWizardStart.
            ManualList.Add("Manual 1");
            ManualList.Add("Manual 2");
            ManualList.Add("Manual 3");
            ManualList.Add("Manual 4");
            ManualList.Add("Manual 5");
            ManualList.Add("Manual 6");
            ManualList.Add("Pedal 1");
            ManualList.Add("Pedal 2");
            ManualList.Add("Piano");

            // Same order as EFUNCTION, as FunctionListSelected is cast to it.
            FunctionList = new ObservableCollection<string>();
            FunctionList.Add("Setup");
            FunctionList.Add("Settings");
            FunctionList.Add("System");
            FunctionList.Add("Coupler");

            ManualListSelected = 0;

            FunctionListSelected = 0;

            HwList = new ObservableCollection<string>();
            HwList.Add("1.3.0.0");
            HwList.Add("2.0.0.0");
            HwList.Add("3.0.0.0");

            HwListSelected = 2;


            IpDataList = new IpData();

            _telnetPrompt = "";

            Coupler = new SampleCollection<string>();



        }

        /// <summary>
        /// Raises PropertyChanged with the given name when anyone is subscribed. Names are plain
        /// strings, so renaming a property also means changing its string here.
        /// </summary>
        private void OnPropertyChanged(string text)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(text));
            }
        }


    }
}
