// Replacement for the bridge library's Calendar: the fields the game reads of a UTC time in ms.
using System;

namespace J2ME.Classes.com.nttdocomo.ui
{
    public class Calendar
    {
        private DateTime m_t;

        public static Calendar getInstance() { return new Calendar(); }

        public void setTimeInMillis(long ms) { m_t = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms); }

        /// <summary>1 year, 2 month (0-11), 5 day of the month, 11 hour, 12 minute.</summary>
        public int get(int field)
        {
            return field == 1 ? m_t.Year : field == 2 ? m_t.Month - 1 : field == 5 ? m_t.Day : field == 11 ? m_t.Hour : m_t.Minute;
        }
    }
}
