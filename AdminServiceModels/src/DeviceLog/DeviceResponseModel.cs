/*
 * Carries a device identifier and that device's last synchronization time.
 */
using System;

namespace AdminService.Models.DeviceLog
{
    public class DeviceResponseModel
    {
        public string DeviceId { get; set; }
        public DateTime LastSyncTime { get; set; }
    }
}
