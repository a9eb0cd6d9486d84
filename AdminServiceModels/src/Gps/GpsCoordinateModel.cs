/*
 * Carries one latitude and longitude pair together with the begin and end times attached to it.
 */
using System;

namespace AdminService.Models.Gps
{
    public class GpsCoordinateModel
    {
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
