using System;

namespace MitaTo
{
    /// <summary>
    /// The sensor the user connected to, known again by its Id when a scan finds it.
    /// </summary>
    public class Local_device
    {
        public Guid Id { get; set; }
        public int BatteryStatus { get; set; }
    }
}
