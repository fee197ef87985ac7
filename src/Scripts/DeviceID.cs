/*
 * Returns a per-device id: a 32-hex-digit GUID made on the first call and kept in the uid
 * PlayerPrefsString, so later calls return the same value.
 */
using System;
using Solitaire.Utilities;

namespace Solitaire
{
    public static class DeviceID
    {
        private static readonly PlayerPrefsString uid = new PlayerPrefsString("DeviceUID", string.Empty);

        public static string GenerateDeviceUID()
        {
            if (string.IsNullOrEmpty(uid.Value))
            {
                uid.Value = Guid.NewGuid().ToString("N");
            }
            return uid.Value;
        }
    }
}
