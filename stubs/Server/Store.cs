// Part of the replacement server (stubs/Server): its in-memory state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    /// <summary>
    /// Accounts, tokens, devices and observations. Every member locks the store.
    /// </summary>
    public class Store
    {
        public class Account
        {
            public string Email { get; set; }
            public string Password { get; set; }
        }

        public class Device
        {
            public Account Owner { get; set; }
            public string Name { get; set; }
            public byte[] Identifier { get; set; }
            public int Status { get; set; }
            public int Range { get; set; }
        }

        public class Sighting
        {
            public byte[] Identifier { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public DateTime Time { get; set; }
        }

        public readonly object Lock = new object();
        public List<Account> Accounts { get; } = new List<Account>();
        public Dictionary<string, Account> Tokens { get; } = new Dictionary<string, Account>();
        public List<Device> Devices { get; } = new List<Device>();
        public List<Sighting> Sightings { get; } = new List<Sighting>();

        public Account FindAccount(string email)
        {
            return Accounts.FirstOrDefault(account => string.Equals(account.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public Device FindDevice(byte[] identifier)
        {
            return identifier == null ? null : Devices.FirstOrDefault(device => device.Identifier.SequenceEqual(identifier));
        }

        /// <summary>
        /// Removes a device and what was seen of it.
        /// </summary>
        public void RemoveDevice(Device device)
        {
            Devices.Remove(device);
            Sightings.RemoveAll(sighting => sighting.Identifier.SequenceEqual(device.Identifier));
        }
    }
}
