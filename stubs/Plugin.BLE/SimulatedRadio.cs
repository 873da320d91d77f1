// Stand-in for the phone's Bluetooth radio and the juggling sensor (Plugin.BLE's platform part).
// A scan finds, on a background thread, the sensor "FootSensor" and one device without "foot" in
// its name. The sensor's service ff00 has the notify characteristic ff02 and the write
// characteristic ff01. Once updates start it sends its battery packet FE 0E E1 <SENSOR_BATTERY>;
// after F1 0A D1 is written it sends juggle packets FE 0E E2 ... whose bytes 10 to 13 sum to its
// running total, one more juggle a packet until SENSOR_JUGGLES are done, then the last packet again.
// With SENSOR_LOST_AFTER set, the link drops after that many juggle packets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    class SimulatedRadio : IBluetoothLE, IAdapter
    {
        public static readonly Guid SensorId = Guid.Parse("f0070000-0000-4000-8000-000000000001");

        readonly SimulatedDevice[] inRange;
        int scan;

        public SimulatedRadio()
        {
            inRange = new[]
            {
                new SimulatedDevice(this, SensorId, "FootSensor", true),
                new SimulatedDevice(this, Guid.Parse("0e7e0000-0000-4000-8000-000000000002"), "Headphones", false)
            };
        }

        public IAdapter Adapter => this;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public bool IsScanning { get; private set; }
        public IList<IDevice> DiscoveredDevices { get; } = new List<IDevice>();
        public IList<IDevice> ConnectedDevices { get; } = new List<IDevice>();

        public async Task StartScanningForDevicesAsync()
        {
            int thisScan = ++scan;
            IsScanning = true;
            await Task.Run(async () =>
            {
                foreach (var device in inRange)
                {
                    await Task.Delay(100);
                    if (thisScan != scan)
                    {
                        return;
                    }
                    // A connected device does not advertise, so a scan does not find it.
                    if (device.State == DeviceState.Connected)
                    {
                        continue;
                    }
                    DiscoveredDevices.Add(device);
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                }
            });
            if (thisScan == scan)
            {
                IsScanning = false;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            scan++;
            IsScanning = false;
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device)
        {
            var simulated = (SimulatedDevice)device;
            simulated.State = DeviceState.Connecting;
            await Task.Delay(50);
            simulated.State = DeviceState.Connected;
            simulated.JugglePacketsSent = 0;
            ConnectedDevices.Add(simulated);
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            Drop((SimulatedDevice)device);
            return Task.CompletedTask;
        }

        void Drop(SimulatedDevice device)
        {
            device.State = DeviceState.Disconnected;
            device.Notify?.StopUpdatesAsync();
            ConnectedDevices.Remove(device);
        }

        internal void LoseLink(SimulatedDevice device)
        {
            Drop(device);
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "Link lost" });
        }
    }

    class SimulatedDevice : IDevice, IService
    {
        static readonly Guid ServiceId = Guid.Parse("0000ff00-0000-1000-8000-00805f9b34fb");
        static readonly Guid NotifyId = Guid.Parse("0000ff02-0000-1000-8000-00805f9b34fb");
        static readonly Guid WriteId = Guid.Parse("0000ff01-0000-1000-8000-00805f9b34fb");

        readonly SimulatedRadio radio;
        readonly SensorCharacteristic write;

        public SimulatedDevice(SimulatedRadio radio, Guid id, string name, bool isSensor)
        {
            this.radio = radio;
            Id = id;
            Name = name;
            if (isSensor)
            {
                Notify = new SensorCharacteristic(this, false);
                write = new SensorCharacteristic(this, true);
            }
        }

        public Guid Id { get; }
        public string Name { get; }
        public DeviceState State { get; set; }
        internal SensorCharacteristic Notify { get; }
        internal int JugglePacketsSent { get; set; }

        // The sensor's lifetime count: it does not start at 0.
        internal int Total = 137;
        internal int JugglesLeft;
        internal bool InSession;
        bool baselineSent;

        public async Task<IService> GetServiceAsync(Guid id)
        {
            await Task.Delay(10);
            return Notify != null && id == ServiceId ? this : null;
        }

        public async Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            await Task.Delay(10);
            if (id == NotifyId) return Notify;
            if (id == WriteId) return write;
            return null;
        }

        internal static int Setting(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
        }

        internal void Command(byte[] data)
        {
            if (data.SequenceEqual(new byte[] { 0xF1, 0x0A, 0xD1 }))
            {
                JugglesLeft = Setting("SENSOR_JUGGLES", 12);
                // Four bytes of at most 255 hold the total, so it starts over before it would overflow.
                if (Total + JugglesLeft > 1020)
                {
                    Total = 137;
                }
                InSession = true;
                baselineSent = false;
            }
        }

        internal byte[] NextJugglePacket()
        {
            // The first packet of a session carries the total before it; each later one adds a juggle.
            if (baselineSent && JugglesLeft > 0)
            {
                Total++;
                JugglesLeft--;
            }
            baselineSent = true;
            JugglePacketsSent++;
            var packet = new byte[14];
            packet[0] = 0xFE;
            packet[1] = 0x0E;
            packet[2] = 0xE2;
            int rest = Total;
            for (int i = 10; i < 14; i++)
            {
                packet[i] = (byte)Math.Min(255, rest);
                rest -= packet[i];
            }
            return packet;
        }

        internal void CheckLink()
        {
            int lostAfter = Setting("SENSOR_LOST_AFTER", 0);
            if (lostAfter > 0 && JugglePacketsSent >= lostAfter)
            {
                radio.LoseLink(this);
            }
        }
    }

    class SensorCharacteristic : ICharacteristic
    {
        readonly SimulatedDevice sensor;
        int updates;

        public SensorCharacteristic(SimulatedDevice sensor, bool canWrite)
        {
            this.sensor = sensor;
            CanWrite = canWrite;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public byte[] Value { get; private set; }
        public bool CanWrite { get; }

        public async Task<bool> WriteAsync(byte[] data)
        {
            await Task.Delay(30);
            sensor.Command(data);
            return true;
        }

        public async Task StartUpdatesAsync()
        {
            await Task.Delay(20);
            int run = ++updates;
            _ = Task.Run(() => Send(run)).ContinueWith(t => Console.Error.WriteLine("! error in a sensor packet's handler: " + t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        public Task StopUpdatesAsync()
        {
            updates++;
            return Task.CompletedTask;
        }

        async Task Send(int run)
        {
            Raise(new byte[] { 0xFE, 0x0E, 0xE1, (byte)SimulatedDevice.Setting("SENSOR_BATTERY", 80) });
            while (true)
            {
                await Task.Delay(100);
                if (run != updates || sensor.State != DeviceState.Connected)
                {
                    return;
                }
                if (sensor.InSession)
                {
                    // Once its juggles are done the sensor repeats its last packet until updates stop.
                    Raise(sensor.NextJugglePacket());
                    sensor.CheckLink();
                }
            }
        }

        void Raise(byte[] packet)
        {
            Value = packet;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
