/*
 * Groups a list of GpsCoordinateModel entries under one user identifier.
 */
using System;
using System.Collections.Generic;

namespace AdminService.Models.Gps
{
    public class GpsResponseModel
    {
        public Guid UserId { get; set; }
        public List<GpsCoordinateModel> Coordinates { get; set; }
    }
}
