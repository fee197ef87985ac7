using System;
using UnityEngine;

namespace Solitaire
{
    public static class DeviceID
    {
        private const string Key = "DeviceUID";

        public static string GenerateDeviceUID()
        {
            string uid = PlayerPrefs.GetString(Key, string.Empty);
            if (string.IsNullOrEmpty(uid))
            {
                uid = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(Key, uid);
                PlayerPrefs.Save();
            }
            return uid;
        }
    }
}
