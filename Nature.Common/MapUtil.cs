/*
 * Converts WGS84 coordinates to GCJ-02. Points outside a fixed latitude/longitude box come back
 * unchanged. Otherwise, TransformLat and TransformLon evaluate polynomial-plus-sine series at
 * offsets from (105, 35). Those raw offsets are scaled into degrees with the constants A and EE
 * and a latitude-dependent factor, then added to the input.
 */
using System;

namespace Nature.Common
{
    /// <summary>
    /// 地图坐标转换。
    /// </summary>
    public class MapUtil
    {
        private const double A = 6378245.0;
        private const double EE = 0.00669342162296594323;

        /// <summary>
        /// WGS84 坐标转为 GCJ-02（国测局）坐标，返回 {纬度, 经度}；国外坐标不转换。
        /// </summary>
        public static decimal[] TransFromWGS84ToGCJ(decimal lat, decimal lon)
        {
            double wgLat = (double)lat, wgLon = (double)lon;
            // For example, longitude -0.1 is outside the box, so the original decimal values are
            // returned without a round trip through double.
            if (wgLon < 72.004 || wgLon > 137.8347 || wgLat < 0.8293 || wgLat > 55.8271)
            {
                return new decimal[] { lat, lon };
            }
            // Both series take (longitude offset, latitude offset) in that order.
            double dLat = TransformLat(wgLon - 105.0, wgLat - 35.0);
            double dLon = TransformLon(wgLon - 105.0, wgLat - 35.0);
            double radLat = wgLat / 180.0 * Math.PI;
            double magic = Math.Sin(radLat);
            // magic is 1 - EE·sin²(lat). Together with its square root, it scales the latitude and
            // longitude offsets differently.
            magic = 1 - EE * magic * magic;
            double sqrtMagic = Math.Sqrt(magic);
            dLat = (dLat * 180.0) / ((A * (1 - EE)) / (magic * sqrtMagic) * Math.PI);
            // Dividing by cos(lat) enlarges the longitude shift as latitude grows.
            dLon = (dLon * 180.0) / (A / sqrtMagic * Math.Cos(radLat) * Math.PI);
            // The sums are computed in double, so the returned decimals keep only double
            // precision.
            return new decimal[] { (decimal)(wgLat + dLat), (decimal)(wgLon + dLon) };
        }

        private static double TransformLat(double x, double y)
        {
            // Taking Sqrt(|x|) keeps the term defined for points west of 105.
            double ret = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            return ret;
        }

        private static double TransformLon(double x, double y)
        {
            double ret = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            return ret;
        }
    }
}
