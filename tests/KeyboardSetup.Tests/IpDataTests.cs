/*
 * Checks IpData against a JSON file in a fresh temp folder: leading-zero trimming, and that adding
 * or removing datasets survives building a new IpData on the same file.
 */
using System;
using System.IO;
using System.Net;
using EspressivoMaster.Model;
using Xunit;

namespace KeyboardSetup.Tests
{
    public class IpDataTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own Guid folder and starts
        /// without a file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "IpData.json");

        [Fact]
        public void LeadingZerosAreNotReadAsOctal()
        {
            IpData data = new IpData(_file);

            Assert.Equal(IPAddress.Parse("192.168.0.10"), IPAddress.Parse(data.IpAddressLeadingZeroRemoval("192.168.000.010")));
        }

        [Fact]
        public void AddedDatasetIsReadBackAfterRestartAndFillsTheAddress()
        {
            new IpData(_file).AddIpDataset("Organ", IPAddress.Parse("10.0.0.7"));

            IpData data = new IpData(_file);
            data.IpListSelected = 0;

            Assert.Equal("Organ", data.IpList[0].Name);
            Assert.Equal("10.0.0.7", data.CurrentIp);
        }

        [Fact]
        public void RemovedDatasetIsGoneAfterRestart()
        {
            IpData data = new IpData(_file);
            data.AddIpDataset("First", IPAddress.Parse("10.0.0.1"));
            data.AddIpDataset("Second", IPAddress.Parse("10.0.0.2"));
            // Removes index 0, "First", so only "Second" is saved.
            data.IpListSelected = 0;
            data.RemoveIpDataset();

            IpData reloaded = new IpData(_file);

            Assert.Equal("Second", Assert.Single(reloaded.IpList).Name);
        }
    }
}
