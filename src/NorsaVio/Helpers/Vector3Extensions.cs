/*
 * Converts a Vector3 to float or string arrays and back, formatting and parsing with en-US number
 * rules so the decimal separator is a dot whatever the device culture.
 */
using System.Globalization;
using UnityEngine;

namespace NorsaVio.Helpers
{
    public static class Vector3Extensions
    {
        private static readonly NumberFormatInfo NumberFormat = new CultureInfo("en-US").NumberFormat;
        
        public static float[] ToFloatArray(this Vector3 v) => new [] { v.x, v.y, v.z };
        
        public static string[] ToStringArray(this Vector3 v) =>
            new [] { v.x.ToString(NumberFormat), v.y.ToString(NumberFormat), v.z.ToString(NumberFormat) };

        public static Vector3 StringArrayToVector3(this string[] arr)
        {
            // Null or short arrays give Vector3.zero, and elements past the third are ignored. A
            // non-numeric entry makes float.Parse throw.
            if(arr == null || arr.Length < 3)
                return Vector3.zero;
            
            var x = float.Parse(arr[0], NumberFormat);
            var y = float.Parse(arr[1], NumberFormat);
            var z = float.Parse(arr[2], NumberFormat);
            return new Vector3(x, y, z);
        }
    }
}
