/*
 * Wraps a public list of PST tracking records that starts empty.
 */
using System.Collections.Generic;

namespace PST_Mover_for_Outlook
{
    public class OBRARO_PST_Track_List
    {
        public List<OBRARO_PST_Track> obraroTrackPSTs = new List<OBRARO_PST_Track>();
    }
}
