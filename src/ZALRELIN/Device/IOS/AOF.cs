/*
 * Runs one backup-based sync of a device. DoWork marks the backup changed and registers seven
 * record readers on it. It subscribes this runner's handler to the FileMapped event of only the
 * reader that matches the requested resource part. It then starts the backup sync and waits on it,
 * and the sync-completed callback marks the runner complete and raises Finished and Stop.
 * MessageNames exposes names held by the attachment reader created during DoWork.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;


namespace ZALRELIN.Device.IOS
{
	class AOF: ITK
	{
		NYF m_vdir;
		/// <summary>
		/// Selects which single reader reports file mapping; the other readers are still
		/// registered, but their events are not observed.
		/// </summary>
		AMDeviceResKey m_part;
		ATF m_records;

		public event VNF Finished;
		public event SyncCompletedHandler Stop;
		
		public AOF(NYF vdir, AMDeviceResKey part, SyncCompletedHandler handler, object state)
		{
			m_vdir = vdir;
			m_part = part;
		}
		
		void OnEvent(object sender, ProgressChangedEventArgs e)
		{
			TransferProgress(e);
		}
		
		void OnEvent(object sender, MHK ev)
		{
			((KTK)this).OnTransferResult(ev);
		}

		protected override bool DoWork(object owner)
		{
			m_vdir.Backup.Change();
			
			AGK sync;
			try
			{
                RNF maniDbReader = m_vdir.Backup.CreateGetSmsRecords(new ZNF(m_vdir.VirtualDir));
				if(m_part == AMDeviceResKey.Messages)
				{
					maniDbReader.FileMapped += OnEvent;
				}
				
				m_records = new ATF(m_vdir.VirtualDir);
				// The result of the registration call is cast back to ATF and kept, because
				// MessageNames reads from this field.
				m_records = (ATF)m_vdir.Backup.CreateGetSmsRecords(m_records);
				if(m_part == AMDeviceResKey.MessagesAttachments)
				{
					m_records.FileMapped += OnEvent;
				}
				
				RNF mmsReader = m_vdir.Backup.CreateGetSmsRecords(new LLF(m_vdir.VirtualDir));
				if(m_part == AMDeviceResKey.MediaFile)
				{
					mmsReader.FileMapped += OnEvent;
				}
				
				RNF smscenterReader = m_vdir.Backup.CreateGetSmsRecords(new UKF(m_vdir.VirtualDir));
				if(m_part == AMDeviceResKey.Preferences)
				{
					smscenterReader.FileMapped += OnEvent;
				}
				
				RNF payplanReader = m_vdir.Backup.CreateGetSmsRecords(new AKF(m_vdir.VirtualDir));
				if(m_part == AMDeviceResKey.GlosDB)
				{
					payplanReader.FileMapped += OnEvent;
				}
				
				RNF vmReader = m_vdir.Backup.CreateGetSmsRecords(new YYF(m_vdir.VirtualDir));
				if(m_part == AMDeviceResKey.VoixRecord)
				{
					vmReader.FileMapped += OnEvent;
				}
				
				RNF imagedbReader = m_vdir.Backup.CreateGetSmsRecords(new MNF(m_vdir.VirtualDir));
				if(m_part == AMDeviceResKey.Image)
				{
					imagedbReader.FileMapped += OnEvent;
				}
			}
			finally
			{
				// Placed in finally so the sync starts and the runner gets its completion callback
				// even if creating a reader throws.
				sync = m_vdir.Backup.BeginSync(true, new SyncCompletedHandler(OnEvent), WZF.Empty);
			}

			return base.WaitFor(sync, 1.0);
		}

		void OnEvent(object sender, SyncCompletedEventArgs e)
		{
			if(!this.IsCompleted)
			{
				base.SetCompletedAsync(e);
			}
			
			RaiseCompleted(this, e);
		}

		void OnEvent(object sender, EventArgs e)
		{
			if(!this.IsCompleted)
			{
				base.SetCompletedAsync(true);
			}
		}

		/// <summary>
		/// Finished fires only while the runner is not yet marked complete; Stop is raised on every
		/// call.
		/// </summary>
		void RaiseCompleted(object sender, SyncCompletedEventArgs e)
		{
			if(!this.IsCompleted)
			{
				VNF handler = Finished;
				if(handler != null)
				{
					handler(this, new WNF(m_vdir.Backup.Device));
				}
			}
			
			SyncCompletedHandler eventHandler = Stop;
			if(eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

        /// <summary>
        /// Valid only after DoWork has run, since m_records is assigned there and nowhere else.
        /// </summary>
        public IList<string> MessageNames
        {
            get
            {
                return m_records.MessageNames;
            }
        }
	}
}
