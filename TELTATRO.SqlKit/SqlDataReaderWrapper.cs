/*
 * Does the same NULL-to-fallback reading as the DbDataReader wrapper, but is bound to
 * SqlDataReader. Each getter asks IsDBNull for ordinal i and returns either the fallback or the
 * reader's typed value. The one-argument overloads supply MinValue, 0 or null, and the caller must
 * already have positioned the reader with Read.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit
{
    public class SqlDataReaderWrapper : Controller
    {
        protected SqlDataReader mDataReader;

        public SqlDataReaderWrapper(SqlDataReader r)
        {
            mDataReader = r;
        }


        public DateTime GetDateTime(int i)
        {
            return GetDateTime(i, DateTime.MinValue);
        }


        public DateTime GetDateTime(int i, DateTime defValue)
        {
            if (mDataReader.IsDBNull(i))
            {
                return defValue;
            }

            return mDataReader.GetDateTime(i);
        }

        public int GetInt(int i, int defValue)
        {
            if (mDataReader.IsDBNull(i))
            {
                return defValue;
            }

            return mDataReader.GetInt32(i);
        }

        public string GetString(int i, string defValue)
        {
            if (mDataReader.IsDBNull(i))
            {
                return defValue;
            }

            // A non-NULL column of another type makes the reader's GetString throw instead of
            // converting the value.
            return mDataReader.GetString(i);
        }

        public string GetString(int i)
        {
            return GetString(i, null);
        }

        public int GetInt(int i)
        {
            return GetInt(i, 0);
        }
    }
}
