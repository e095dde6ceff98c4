/*
 * Wraps a public list of add-in entries that starts empty.
 */
using System.Collections.Generic;

namespace PST_Mover_for_Outlook
{
    public class OutlookAddin_List
    {
        public List<OutlookAddin> obraroAddins = new List<OutlookAddin>();
    }
}
