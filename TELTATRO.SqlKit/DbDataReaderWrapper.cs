/*
 * Reads columns of a DbDataReader by ordinal and turns database NULL into a fallback chosen by the
 * caller. Each getter checks IsDBNull before calling the reader's typed getter, and the
 * one-argument overloads forward with MinValue, 0 or null. The caller positions the reader with
 * Read, because the wrapper never advances or closes it.
 */
using System;
using System.Text;
using System.Data.Common;


using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit
{
    public class DbDataReaderWrapper : Controller
    {
        protected DbDataReader mDataReader;

        public DbDataReaderWrapper(DbDataReader r)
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

            return mDataReader.GetString(i);
        }

        public string GetString(int i)
        {
            return GetString(i, null);
        }

        /// <summary>
        /// A NULL column and a stored 0 both give 0 here; call GetInt(i, -1) to tell them apart
        /// when -1 cannot occur in the data.
        /// </summary>
        public int GetInt(int i)
        {
            return GetInt(i, 0);
        }
    }
}
