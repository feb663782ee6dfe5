/*
 * Plain data holder with three string properties, name, url and czurl, each backed by its own
 * private field and read or written without any checks.
 */
namespace SyvoRia
{
    public class Files
    {
        private string _Name;

        public string name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _URL;

        public string url
        {
            get { return _URL; }
            set { _URL = value; }
        }
        private string _czurl;

        public string czurl
        {
            get { return _czurl; }
            set { _czurl = value; }
        }


    }
}
