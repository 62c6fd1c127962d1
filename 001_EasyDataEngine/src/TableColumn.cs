/*
 * Plain holder for one column's name, type name and length, as returned by GetTableColumns; no
 * value is checked, and Length defaults to zero.
 */
using System;

namespace EasyDataEngine
{
    public class TableColumn
    {
        private string name;
        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        private string type;
        public string Type
        {
            set { type = value; }
            get { return type; }
        }

        private int length;
        public int Length
        {
            set { length = value; }
            get { return length; }
        }
    }
}
