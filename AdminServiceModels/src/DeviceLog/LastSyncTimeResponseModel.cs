/*
 * Carries a user identifier with one last sync time and no device entries.
 */
using System;

namespace AdminService.Models.DeviceLog
{
    public class LastSyncTimeResponseModel
    {
        public Guid UserId { get; set; }
        public DateTime LastSyncTime { get; set; }
    }
}
