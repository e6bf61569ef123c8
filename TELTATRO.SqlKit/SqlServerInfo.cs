/*
 * Names a SQL Server instance and marks it as local or on the network; instances sort by name
 * alone and ignore location. The one-argument constructor takes the location from the host part
 * before the first backslash, as judged by SqlHelpers.IsLocal.
 */
using System;

namespace TELTATRO.SqlKit
{
    public enum SqlServerLocation
    {
        Unknown,
        Local,
        Network
    }

    public struct SqlServerInfo : IComparable<SqlServerInfo>
    {
        private string mServerName;
        private SqlServerLocation mServerLocation;


        public string ServerName {
            get {
                return mServerName;
            }
        }

        public SqlServerLocation ServerLocation {
            get {
                return mServerLocation;
            }
        }


        public SqlServerInfo(string serverName, SqlServerLocation serverLocation)
        {
            mServerName = serverName;
            mServerLocation = serverLocation;
        }

        public SqlServerInfo(string serverName)
        {
            mServerName = serverName;
            // For HOST\SQLEXPRESS, parts[0] is HOST; a name without a backslash is used whole, and
            // a null name throws.
            string[] parts = serverName.Split('\\');
            if ( SqlHelpers.IsLocal(parts[0]) )
            {
                mServerLocation = SqlServerLocation.Local;
            }
            else
            {
                mServerLocation = SqlServerLocation.Network;
            }
        }


        public int CompareTo(SqlServerInfo other)
        {
            return ServerName.CompareTo(other.ServerName);
        }
    }
}
