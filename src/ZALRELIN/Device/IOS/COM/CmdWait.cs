/*
 * Matches any message whose "Command" value equals the name given at construction. A match always
 * yields Result true, and a null or empty name throws ArgumentNullException.
 */
using System;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.COM
{
	public class CmdWait:WaitTask
	{
		string command;

		public CmdWait(string command)
		{
			if(string.IsNullOrEmpty(command))
			{
				throw new ArgumentNullException("Command");
			}
			this.command=command;
		}

		protected override bool TestCommand(NSDictionary dict)
		{
			if(dict!=null)
			{
				object value;
				if(dict.TryGetValue("Command",out value))
				{
					return object.Equals(value,command);
				}
			}

			return false;
		}

		protected override bool DoCommand(NSDictionary dict)
		{
			return true;
		}
	}
}
