using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Registers SQLite functions (classes marked [SQLiteFunction]) that database triggers call,
    /// each one once per process.
    /// </summary>
    public static class SQLiteFunctionHelper
    {
        private static readonly HashSet<Type> registered = new HashSet<Type>();

        /// <summary>
        /// Registers the function class unless it already is; later connections can call it.
        /// </summary>
        public static void SafeRegisterFunction(Type functionType)
        {
            if (functionType == null)
            {
                throw new ArgumentNullException("functionType");
            }
            lock (SqliteHelper.SyncRoot)
            {
                if (registered.Add(functionType))
                {
                    SQLiteFunction.RegisterFunction(functionType);
                }
            }
        }
    }
}
