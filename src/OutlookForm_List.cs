/*
 * Wraps a public list of form entries that starts empty.
 */
using System.Collections.Generic;

namespace PST_Mover_for_Outlook
{
    public class OutlookForm_List
    {
        public List<OutlookForm> obraroCustomForms = new List<OutlookForm>();
    }
}
