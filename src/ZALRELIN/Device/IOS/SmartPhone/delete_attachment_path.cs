/*
 * Registers a one-argument SQLite scalar function that returns its argument as text.
 */
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    [SqliteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class delete_attachment_path : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // With no arguments it returns an empty string.
            if (args.Length < 1) return string.Empty;
            // Convert.ToString turns a null argument into an empty string.
            return Convert.ToString(args[0]);
        }
    }
}
