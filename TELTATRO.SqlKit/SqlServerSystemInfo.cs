/*
 * Immutable value that pairs a system ID and a server name with a SqlServerEditions value. All
 * three are set only through the constructor and exposed as read-only properties.
 */
using System.Data.SqlClient;
using System.Management;





namespace TELTATRO.SqlKit
{
    public struct SqlServerSystemInfo
    {
        private string mSystemID;
        private string mServerName;

        private SqlServerEditions mEdition;

        /// <summary>
        /// Express is the zero member, so default(SqlServerSystemInfo) reports Express, not
        /// Unknown, and has null strings.
        /// </summary>
        public enum SqlServerEditions
        {
            Express,
            Standard,
            Compact,
            Unknown
        }

        public string SystemID {
            get {
                return mSystemID;
            }
        }

        public string ServerName {
            get {
                return mServerName;
            }
        }

        public SqlServerEditions Edition {
            get {
                return mEdition;
            }
        }

        
        public SqlServerSystemInfo(string systemID, string serverName, SqlServerEditions edition)
        {
            mSystemID = systemID;
            mServerName = serverName;
            mEdition = edition;
        }
    }
}
