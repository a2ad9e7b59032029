/*
 * Keeps the known RemoteDevice entries keyed by user name behind a ReaderWriterLockSlim, so
 * readers run in parallel while writers are exclusive. UpdateDevices replaces the whole set and
 * raises Updated, while SetDevices only adds entries. UpdateDeviceStatusAndGetDevices gets or
 * creates the sender's entry and passes its messages through ServerMessagesManager. It then merges
 * the reported status and returns the other devices plus the sender. MessagesManager must be
 * assigned before that method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyraNor
{
    public class RemoteDevicesManager
    {
        public event System.Action<List<RemoteDevice>> Updated;
        /// <summary>
        /// Keys are RemoteDevice.UserName; Dictionary.Add throws on a duplicate name.
        /// </summary>
        Dictionary<string, RemoteDevice> devices;
        ReaderWriterLockSlim locker;

        ServerMessagesManager messagesManager;
        public ServerMessagesManager MessagesManager
        {
            set
            {
                messagesManager = value;
            }
        }

        public RemoteDevicesManager()
        {
            devices = new Dictionary<string, RemoteDevice>();
            locker = new ReaderWriterLockSlim();
        }

        public void UpdateDevices(List<RemoteDevice> remoteDevicesList, string userName)
        {
            try
            {
                locker.EnterWriteLock();

                devices.Clear();
                remoteDevicesList.ForEach(remoteDevice => 
                {
                    remoteDevice.SetMyself(userName);
                    devices.Add(remoteDevice.UserName, remoteDevice);
                }
                );

                // Handlers get a copied list but run while the write lock is still held. Under the
                // lock's default no-recursion policy, a handler that calls back into these locking
                // methods on the same thread throws.
                FireUpdated(new List<RemoteDevice>(devices.Values));
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        void FireUpdated(List<RemoteDevice> remoteDeviceList)
        {
            if (Updated != null)
                Updated(remoteDeviceList);
        }

        public List<RemoteDevice> GetDevices()
        {
            try
            {
                locker.EnterReadLock();                
                // The list is a snapshot, but the RemoteDevice objects are shared, so changes made
                // to them bypass the lock.
                return new List<RemoteDevice>(devices.Values.ToList());
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public void SetDevices(List<RemoteDevice> remoteDevicesList)
        {
            try
            {
                locker.EnterWriteLock();

                // Adds to the existing entries without clearing them and raises no event. A
                // duplicate name throws after earlier items are added, and finally still releases
                // the lock.
                remoteDevicesList.ForEach(d => devices.Add(d.UserName, d));
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public RemoteDevice GetMyself()
        {
            try
            {
                locker.EnterReadLock();
                // Returns null when no device is flagged as Myself.
                return devices.Values.FirstOrDefault(d => d.Myself);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public RemoteDevice GetDevice(string userName)
        {
            try
            {
                // Only one thread at a time can hold the upgradeable lock, so the check and the
                // insert act as one step, and two callers asking for the same new name cannot both
                // add it. A created entry has only UserName set.
                locker.EnterUpgradeableReadLock();

                if (devices.ContainsKey(userName))
                {
                    return devices[userName];
                }
                else
                {
                    try
                    {
                        locker.EnterWriteLock();

                        RemoteDevice remoteDevice = new RemoteDevice();
                        remoteDevice.UserName = userName;
                        devices.Add(userName, remoteDevice);

                        return remoteDevice;
                    }
                    finally
                    {
                        locker.ExitWriteLock();
                    }
                }
            }
            finally
            {
                locker.ExitUpgradeableReadLock();
            }
        }

        public List<RemoteDevice> GetOtherDevices(string userName)
        {
            try
            {
                locker.EnterReadLock();

                // The comparison is an ordinal, case-sensitive match on UserName.
                return devices.Values.Where(d => d.UserName != userName).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public List<RemoteDevice> UpdateDeviceStatusAndGetDevices(RemoteDevice updatedRemoteDevice)
        {
            // Runs first so the sender has an entry. Each call below takes its own lock, so other
            // threads may change the set between steps.
            RemoteDevice myOwn = GetDevice(updatedRemoteDevice.UserName);
            var sendingMessages = messagesManager.Transfer(updatedRemoteDevice.UserName, updatedRemoteDevice.Messages);
            RemoteDevice deviceToSend = myOwn.UpdateFromRemoteDevice(updatedRemoteDevice);
            deviceToSend.Messages = sendingMessages;

            List<RemoteDevice> otherDevices = GetOtherDevices(updatedRemoteDevice.UserName);
            // The sender's merged entry is appended last, after the devices excluding that name.
            otherDevices.Add(deviceToSend);

            otherDevices.ForEach(d => d.SetOnlineBasedOnLastUpdateDate());

            return otherDevices;
        }
    }
}
