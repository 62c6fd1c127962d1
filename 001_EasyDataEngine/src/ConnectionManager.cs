/*
 * Abstract base that only stores a connection string in a settable property, with no validation
 * and no connection opened.
 */
namespace EasyDataEngine
{
    public abstract class ConnectionManager
    {
        private string connectString;

        public string ConnectString
        {
            get
            {
                return connectString;
            }

            set
            {
                connectString = value;
            }
        }
    }
}
