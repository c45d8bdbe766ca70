/*
 * LQV uploads the local calendar database to the device. Companion files go with it when they
 * exist locally, all in one YSV transfer.
 */
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device;
namespace A
{
	internal class LQV : UWV
	{
		public LQV(AWV owner, ZALRELIN.Device.SyncCompletedHandler callback, object state) : base(owner, callback, state)
		{
		}
		
		protected override bool I(object state)
		{
			bool succeeded = false;

			List<RMV>
				
				files;

			// Both companion paths are built from the database path with BTV.I and strings from
			// the DAV table.
			string

				firstCompanionPath = BTV.I(DatabasePath, DAV.I(4660)),
				secondCompanionPath = BTV.I(DatabasePath, DAV.I(4669));
			
			files = new List<RMV>();
			// The main database file is always part of the transfer.
			files.Add(new ESV(DatabasePath, DAV.I(4678), null, OAV.I));

			// Each companion file is added only when it exists locally.
			if (File.Exists(firstCompanionPath))
				files.Add(new ESV(firstCompanionPath, DAV.I(4755), null, OAV.I));
			
			if (File.Exists(secondCompanionPath))
				files.Add(new ESV(secondCompanionPath, DAV.I(4840), null, OAV.I));

			// When ZL is true the transfer is skipped and succeeded stays false.
			if (!ZL)
			{
				JVL
					
					connection = Owner.Device.ZW;

				YSV
					
					transfer = new YSV(connection, files.ToArray(), null, OAV.I);

				succeeded = BB(transfer, (string) null, IAN.EstimatingRemainTime, 0.1);
			}

			// CV runs whether or not the transfer ran.
			CV();

			return succeeded;
		}
	}
}
