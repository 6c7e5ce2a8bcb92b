/*
 * Holds a file name and a file path given at construction. Both can be replaced later through
 * their setters, and no value is checked.
 */
namespace CoreLib
{
    public class ConnectionLoader
    {
        private string fileName;
        private string filePath;

        public ConnectionLoader(string fileName, string filePath)
        {
            this.FileName = fileName;
            this.FilePath = filePath;
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
    }
}
