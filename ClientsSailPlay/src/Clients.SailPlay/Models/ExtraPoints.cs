/*
 * Wraps the single "points_delta" decimal that CartData exposes as ExtraPoints.
 */
using System;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class ExtraPoints
    {
        [JsonProperty(PropertyName = "points_delta")]
        public Decimal PointsDelta { get; set; }
    }
}
