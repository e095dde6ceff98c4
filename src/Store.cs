/*
 * Holds the details of one store: owner and computer, display name and address, file path, store
 * ID, size and counts, with several yes/no traits kept as strings. Stores wraps a list of them and
 * is the type that XML_Tasks.DeSerializeStores reads back from XML.
 */
using System.Collections.Generic;

namespace PST_Mover_for_Outlook
{
    public class Store
    {
        private string computer = "";
        private string displayName = "";
        private string primarySMTP = "";
        private string loggedInUser = "";
        private string exchangeStoreType = "";
        private string filePath = "";
        private string isCachedExchange = "";
        private string isConversationEnabled = "";
        private string isDataFileStore = "";
        private string isOpen = "";
        private string storeID = "";
        /// <summary>
        /// The counts are float and the file size is long; all start at 0, and the strings start
        /// empty.
        /// </summary>
        private float folderCount = 0;
        private float itemCount = 0;
        private long fileSize = 0;
        public string Computer { get { return computer; } set { computer = value; } }
        public string DisplayName { get { return displayName; } set { displayName = value; } }
        public string PrimarySMTP { get { return primarySMTP; } set { primarySMTP = value; } }
        public string LoggedInUser { get { return loggedInUser; } set { loggedInUser = value; } }
        public string ExchangeStoreType { get { return exchangeStoreType; } set { exchangeStoreType = value; } }
        public string FilePath { get { return filePath; } set { filePath = value; } }
        public string IsCachedExchange { get { return isCachedExchange; } set { isCachedExchange = value; } }
        public string IsConversationEnabled { get { return isConversationEnabled; } set { isConversationEnabled = value; } }
        public string IsDataFileStore { get { return isDataFileStore; } set { isDataFileStore = value; } }
        public string IsOpen { get { return isOpen; } set { isOpen = value; } }
        public string StoreID { get { return storeID; } set { storeID = value; } }
        public float FolderCount { get { return folderCount; } set { folderCount = value; } }
        public float ItemCount { get { return itemCount; } set { itemCount = value; } }
        public long FileSize { get { return fileSize; } set { fileSize = value; } }

    }
    public class Stores
    {
        /// <summary>
        /// Unlike RelocatePST_List, this list field starts null, and nothing here creates it.
        /// </summary>
        public System.Collections.Generic.List<Store> stores;
    }
}
