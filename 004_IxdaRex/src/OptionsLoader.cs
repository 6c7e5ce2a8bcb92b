/*
 * Holds three plain strings, an ID, a name and a path, read and written through properties without
 * checks; the empty constructor leaves all three null.
 */
using System.IO;

namespace IxdaRex
{
    class OptionsLoader
    {
        string id;
        string name;
        string path;

        public OptionsLoader()
        {
        }
          
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }
    }
}
