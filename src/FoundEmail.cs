/*
 * Holds one email address with the number of times it was found; the fields start as an empty
 * string and zero, and the setters accept any value unchecked.
 */
namespace PST_Mover_for_Outlook
{
    public class FoundEmail
    {
        private string email = "";
        private int foundCount = 0;
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }
        public int FoundCount
        {
            get
            {
                return foundCount;
            }
            set
            {
                foundCount = value;
            }
        }
    }
}
