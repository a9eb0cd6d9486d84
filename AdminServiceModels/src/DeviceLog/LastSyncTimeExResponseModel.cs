/*
 * Carries a user identifier and a last sync time, plus an array of DeviceResponseModel entries for
 * that user.
 */
using System;

namespace AdminService.Models.DeviceLog
{
    public class LastSyncTimeExResponseModel
    {
        public Guid UserId { get; set; }
        public DateTime LastSyncTime { get; set; }
        public DeviceResponseModel[] Devices { get; set; }
    }
}
