/*
 * Plain data holder with an integer ID, image strings and comment text, starting empty.
 */
using System.Collections.Generic;

namespace MaintenanceLog.Views
{
    public class savedItems
    {
        public int ID;
        public List<string> images = new List<string>();
        public string Comments = "";

        public savedItems() { }
    }
}
