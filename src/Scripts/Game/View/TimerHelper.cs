/*
 * Formats durations as MM:SS, switching to HH:MM:SS once the hours are above zero, either from an
 * ITimer's fields or from a seconds count.
 */
namespace Solitaire.Game.View
{
    public static class TimerHelper
    {
        public static string GetFormattedTime(this ITimer obj)
        {
            return GetFormattedTime(obj.Hours, obj.Minutes, obj.Seconds);
        }

        public static string GetFormattedTime(int Hours, int Minutes, int Seconds)
        {
            // e.g. 0, 5, 7 gives "05:07" and 1, 2, 5 gives "01:02:05".
            if (Hours > 0)
            {
                return string.Format("{0}:{1}:{2}", Hours.ToString("00"), Minutes.ToString("00"), Seconds.ToString("00"));
            }
            return string.Format("{0}:{1}", Minutes.ToString("00"), Seconds.ToString("00"));
        }

        public static string GetFormattedTime(float time)
        {
            // Fractional seconds are floored, e.g. 59.9 becomes 59 and shows "00:59".
            int intTime = (int)System.Math.Floor(time);
            int Hours;
            int Minutes;
            int Seconds;
            Hours = intTime / 3600;
            intTime %= 3600;
            Minutes = intTime / 60;
            Seconds = intTime % 60;

            return GetFormattedTime(Hours, Minutes, Seconds);
        }
    }
}
