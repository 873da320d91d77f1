// Stand-in for the Xam.Plugin.Connectivity package: this machine is reported connected.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        class Connectivity : IConnectivity
        {
            /// <summary>
            /// Always true; the plugin reports the device's actual network state.
            /// </summary>
            public bool IsConnected => true;
        }

        public static bool IsSupported => true;

        public static IConnectivity Current { get; } = new Connectivity();
    }
}
