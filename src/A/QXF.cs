/*
 * Runs a device sync job that opens a sync session on the device and can rebuild its media
 * collection after a restore. BeginDeviceSession retries the session handshake and then hands the
 * device to the nested PXF, which attaches packet handlers and queues the running-state packets
 * the device sends. ResetMediaCollectionAfterRestoring builds a command dictionary and writes it,
 * with a signature, as files on the device. It then drains PXF's queue and creates each folder the
 * device asks for until a cancel, status, finishing or sync-complete packet arrives. Every read of
 * InteractiveDevice starts a polling timer, which CleanTimer stops on completion or disposal.
 */
using ZALRELIN;

namespace A
{
	internal class QXF : ITK
	{
		private const string SyncMediaPath = "/iTunes_Control/Sync/Media";
		protected System.Threading.Timer jobTimer;
		protected XYE connection;
		protected WYE interactiveDevice;
		protected FCF deviceOptions;
		protected OYE deviceSession;
		protected System.Collections.Generic.ICollection<RXF> syncItems;
		protected PXF deviceSyncProcessor;
		private System.Boolean progressReported;
		/// <summary>
		/// Written into every reset command built by BuildResetMediaCollectionCommand;
		/// ResetMediaCollectionAfterRestoring sets it back to 1 before each build.
		/// </summary>
		protected int deviceMaxDataclassVersion = 1;

		public QXF(XYE connection, System.Collections.Generic.ICollection<RXF> syncItems, FCF deviceOptions, ZALRELIN.Device.SyncCompletedHandler asyncCompleted , System.Object userToken)
			: base(asyncCompleted, userToken)
		{
			this.connection = connection;
			this.deviceSession = connection.I;
			this.syncItems = syncItems;
			this.deviceOptions = deviceOptions;
			this.deviceSyncProcessor = new PXF(this);

			// Hands this job to the connection together with AZE.Synchronizing once every field
			// above is set.
			connection.I(AZE.Synchronizing, this);
		}

		protected bool BeginDeviceSession()
		{
			return BeginDeviceSession(deviceOptions);
		}

		/// <summary>
		/// Parses with NumberStyles.Any under the invariant culture, so "1,000" gives 1000. A null,
		/// empty or unparsable string gives defaultValue.
		/// </summary>
		private int TryGetIntDeviceSyncOption(string str, int defaultValue)
		{
			int value;
			if (System.Int32.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		public override void AB()
		{
			base.AB();
			// Detaches the packet handlers after the base work, so no more device packets reach
			// this job's queue.
			deviceSyncProcessor.UnRegister();
		}

		protected override void Z(bool disposing)
		{
			if (disposing)
			{
				// Reset goes through the InteractiveDevice getter, which can start the timer.
				// CleanTimer therefore has to come after it, or that timer would outlive the job.
				deviceSyncProcessor.Reset();
				CleanTimer();
			}
			base.Z(disposing);
		}

		internal void DeviceSyncProcesser_ProgressChanged(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// Progress is dropped when this job or the sending item has its RB flag set, or when
			// the sender is not a TXF. Forwarded events name this job as sender, not the item.
			if (base.RB) return;

			TXF item = sender as TXF;
			if (item == null) return;
			if (item.RB) return;

			if (false == progressReported)
			{
				progressReported = true;
			}

			base.VF(this, e);
		}

		protected override void HB(ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			// Stops polling before the base raises completion.
			CleanTimer();
			base.HB(e);
		}

		private void CreateTimer()
		{
			if (jobTimer == null)
			{
				// The first check runs 20 s after creation and then every 10 s. The null test
				// means repeated calls keep a single timer.
				jobTimer = new System.Threading.Timer(JobTimerCallback, null, 20000, 10000);
			}
		}

		private void CleanTimer()
		{
			// The field is cleared before Dispose, so a second call finds nothing to dispose and a
			// later CreateTimer builds a fresh timer.
			System.Threading.Timer jobTimer = this.jobTimer;
			if (null != jobTimer)
			{
				this.jobTimer = null;
				jobTimer.Dispose();
			}
		}

		/// <summary>
		/// 定时任务回调
		/// </summary>
		private void JobTimerCallback(object state)
		{
			try
			{
				// Waits up to 10 s for the connectivity check; when it fails, CB is called on the
				// device.
				bool isConnected = IsDeviceConnected(10000);
				if (!isConnected)
				{
					((QBF)interactiveDevice).CB();
				}
			}
			catch (System.Exception ex)
			{
				// Exceptions are logged here rather than let out, because an unhandled exception
				// on a thread-pool timer thread ends the process.
				VPK.I(VZF.I(169747), ex);
			}
		}

		protected bool IsItemNeedSync(FCF dso, ZALRELIN.Device.MediaCategoryType m)
		{
			// Media matches any category with a bit in AllAudioVideoMask. Photo, Podcast and
			// Audiobook need an exact match. Any other option gives false.
			switch (dso)
			{
			  case FCF.Media:
				return (0 != (m & ZALRELIN.Device.MediaCategoryType.AllAudioVideoMask));
			  case FCF.Photo:
				return (m == ZALRELIN.Device.MediaCategoryType.Photo);
			  case FCF.Podcast:
				return (m == ZALRELIN.Device.MediaCategoryType.Podcast);
			  case FCF.Audiobook:
				return (m == ZALRELIN.Device.MediaCategoryType.Audiobook);
			}
			return false;
		}

		/// <summary>
		/// 设置设备为同步状态
		/// </summary>
		protected bool BeginDeviceSession(FCF fcf)
		{
			// Tries the handshake at most twice, and only while base.AE holds. An attempt where
			// BB() fails still counts: first miss leaves 1, second leaves 0 and the loop returns
			// false.
			bool notifySessionStarted = false;
			bool canPrompt = true;
			int rertyTimes = 2;
			do
			{
				// The device is fetched again from the connection on each attempt, since CB may
				// have been called on the previous one.
				interactiveDevice = connection.I;
				AGK headlocksReleasedWarning = interactiveDevice.FB();

				if (((QBF)interactiveDevice).BB())
				{
					CreateTimer();

					bool syncBegun = interactiveDevice.DB(fcf);
					if (!interactiveDevice.HB)
					{
						// When HB is false, waits up to 600000 ms for the FB task. If that wait
						// fails, the IBF task is run before going on.
						if (!base.VE(headlocksReleasedWarning, 600000))
						{
							base.UE(new IBF(connection));
							canPrompt = true;
						}
					}

					AGK notifySyncStarted = interactiveDevice.EB(fcf, null, WZF.I);
					// The start notice gets 60000 ms. Only success registers the packet handlers,
					// which ResetMediaCollectionAfterRestoring relies on to receive status
					// packets.
					notifySessionStarted = base.VE(notifySyncStarted, 60000);
					canPrompt = (!interactiveDevice.HB);

					if (notifySessionStarted)
					{
						deviceSyncProcessor.Register(interactiveDevice);
						return notifySessionStarted;
					}

					// Failed with HB false: CB is called on the device before the next attempt.
					if (canPrompt)
					{
						canPrompt = false;
						((QBF)interactiveDevice).CB();
					}
				}

				rertyTimes--;
			} while (base.AE && (!notifySessionStarted && rertyTimes > 0));

			return notifySessionStarted;
		}

		protected bool TryDeviceReset()
		{
			// isFailed starts true and is overwritten by whichever step runs last; its final value
			// is returned as-is.
			bool isFailed = true;
			QQF restoring = new QQF(connection);
			if (restoring.DB)
			{
				isFailed = false;
				// Marks the device with IB, which later decides whether the media collection is
				// rebuilt.
				InteractiveDevice.IB = restoring.DB;
				// Below major version 7 the QQF object runs its own ans step, and only when its EB
				// is set. From 7 on, the IBF task runs, and Z is called on the QQF when its CB is
				// set.
				if (connection.I.I.Major < 7)
				{
					if (restoring.EB)
					{
						isFailed = restoring.ans();
					}
				}
				else
				{
					isFailed = base.UE(new IBF(connection));
					if (restoring.CB)
					{
						restoring.Z();
					}
				}

				// Rebuilds the collection only if the step above returned true and IB is still
				// set.
				if (isFailed && InteractiveDevice.IB)
				{
					isFailed = ResetMediaCollectionAfterRestoring();
				}

				return isFailed;
			}

			// Taken when the QQF's DB was false: the IBF task runs only if the connection's AB
			// string matches (current culture, ignoring case) and the QQF's CB is set.
			if (connection.I.AB.Equals(VZF.I(169772), System.StringComparison.CurrentCultureIgnoreCase))
			{
				if (restoring.CB)
				{
					isFailed = base.UE(new IBF(connection));
					if (isFailed)
					{
						// Uses the field, not InteractiveDevice, so no device is fetched and no
						// timer is started here. Without a device the rebuild runs at once.
						if (interactiveDevice != null)
						{
							interactiveDevice.IB = true;
						}
						else
						{
							isFailed = ResetMediaCollectionAfterRestoring();
						}
					}
				}
			}

			if (interactiveDevice != null)
			{
				if (interactiveDevice.IB)
				{
					// Also covers an IB flag set by an earlier call, so a pending rebuild is
					// retried.
					isFailed = ResetMediaCollectionAfterRestoring();
				}
			}

			return isFailed;
		}

		private bool ResetMediaCollectionAfterRestoring()
		{
			bool ret = false;
			// The whole rebuild runs with the Media option; the caller's option is put back in the
			// finally block below.
			FCF osType = deviceOptions;
			FCF all = FCF.Media;
			deviceOptions = all;
			if (BeginDeviceSession(all))
			{
				AGK ejectFinishedTask = null;
				AGK syncBeginTask = null;
				try
				{
					deviceMaxDataclassVersion = 1;
					TQK command = BuildResetMediaCollectionCommand(connection);
					if (VPK.I(UPK.Debug))
					{
						VPK.I(VZF.I(36243) + command.ToString(), UPK.Debug);
					}

					// Creates the command directory on the device when GB reports it missing.
					if (!deviceSession.GB(VZF.I(66897)))
					{
						bool created = deviceSession.HB(VZF.I(66897));
					}

					// The serialized command bytes are signed by the device object, and the
					// signature goes to a second file beside the command.
					byte[] commandData = IDF.I(command);
					WriteFileToDevice(deviceSession, VZF.I(169781), commandData);
					byte[] signature = InteractiveDevice.DB(commandData);
					WriteFileToDevice(deviceSession, VZF.I(169874), signature);
					bool statusSended = WaitDeviceStatusSendedBack();
					ejectFinishedTask = CreateInteractiveDeviceEjectFinishedTask();
					// Both tasks are created before the wait below, and the finally block releases
					// them on every path past this point.
					syncBeginTask = CreateSynchronizingBeginTask();

					if (WaitForInteractiveDeviceToSynced(all))
					{
						// Status packets are served until the job stops or the device sends a cancel,
						// status, finishing or sync-complete message; a null status means the wait
						// ended without data.
						while (base.AE && !deviceSyncProcessor.IsRunningStateChanged)
						{
							TQK status = deviceSyncProcessor.WaitForDeviceNotifyStatus();
							if (status != null)
							{
								// Each status packet names folders the device wants. OXF always
								// starts with IsNeedTransferringCompleted false, so every listed
								// folder gets a CreateNewFolder call with persistent id -1.
								System.Collections.Generic.Dictionary<string, OXF> dictionary = GetNeedStorageSize(status);
								foreach (System.Collections.Generic.KeyValuePair<string, OXF> newMediaFolders in dictionary)
								{
									if (!newMediaFolders.Value.IsNeedTransferringCompleted)
									{
										bool promptCreateNewFolder = CreateNewFolder(newMediaFolders.Key, newMediaFolders.Value.ExpectedStorageType, -1);
									}
								}
							}
						}
						// The rebuild counts as done only when the sync-begin task completes.
						ret = base.VE(syncBeginTask);
					}
				}
				catch (System.Exception ex0)
				{
					VPK.Z(VZF.I(36170), ex0);
					// The exception and its message are kept on the job, and the device is told to
					// finish with result 2.
					base.VF = ex0;
					this.CB = ex0.Message;
					NotifyDeviceToFinishingDeviceSession(2);
				}
				finally
				{
					// Any cancelled or failed run tells the device to finish with result 2.
					if (base.RB || !ret)
					{
						bool cancel = NotifyDeviceToFinishingDeviceSession(2);
					}

					if (ejectFinishedTask != null)
					{
						bool ejected = base.VE(ejectFinishedTask);
						ejectFinishedTask.AB();
					}
					if (syncBeginTask != null)
					{
						syncBeginTask.AB();
					}

					// Success clears IB, so TryDeviceReset will not rebuild again.
					if (ret)
					{
						InteractiveDevice.IB = false;
					}
					deviceOptions = osType;
				}
			}

			return ret;
		}

		protected System.Collections.Generic.Dictionary<string, OXF> GetNeedStorageSize(TQK currentProcessingOsVersions)
		{
			System.Collections.Generic.Dictionary<string, OXF> fileStorageSizes = new System.Collections.Generic.Dictionary<string, OXF>();
			// Reads a dictionary whose keys map to arrays of folder dictionaries; if it is
			// missing, an empty result is returned.
			TQK directoryList = currentProcessingOsVersions.BB(VZF.I(169975), KDG.I);
			if (directoryList != null)
			{
				foreach (System.Collections.Generic.KeyValuePair<string, System.Object> osVersion in directoryList)
				{
					string major = osVersion.Key;
					RQK deviceFiles = (RQK)osVersion.Value;
					foreach (TQK folderProperty in deviceFiles)
					{
						string name = folderProperty.GB(VZF.I(167551), System.String.Empty);
						// A folder with no type of its own takes its outer key as type.
						string type = folderProperty.GB(VZF.I(167566), major);
						bool isFolderExists = folderProperty.DB(VZF.I(167585), false);
						int cstat = folderProperty.EB(VZF.I(167606), -1);
						// Entries with an empty name are skipped. A repeated name overwrites the
						// earlier entry, so the last one wins.
						if (!System.String.IsNullOrEmpty(name))
						{
							OXF destinationFolder = new OXF(name, type, isFolderExists, cstat);
							fileStorageSizes[name] = destinationFolder;
						}
					}
				}
			}
			return fileStorageSizes;
		}

		private TQK BuildResetMediaCollectionCommand(XYE connection)
		{
			System.DateTime utcNow = System.DateTime.UtcNow;
			TQK command = new TQK();
			RQK directories = new RQK();
			command.Add(VZF.I(36349), directories);
			// The command holds an array, the version from deviceMaxDataclassVersion and the
			// current UTC time.
			command.Add(VZF.I(36226), deviceMaxDataclassVersion);
			command.Add(VZF.I(36207), utcNow);

			TQK dirmodif = new TQK();
			int io1ret = directories.Add(dirmodif);
			TQK folderProperty0 = new TQK();
			dirmodif.Add(VZF.I(170016), folderProperty0);
			folderProperty0.Add(VZF.I(170031), -1);
			// This tick value also goes into the client-info entry. The second IVF.api() call
			// below gets its own value.
			long ticks = IVF.api();
			folderProperty0.Add(VZF.I(170060), ticks);
			folderProperty0.Add(VZF.I(170103), -1);
			dirmodif.I(VZF.I(36393), VZF.I(170138));
			dirmodif.Add(VZF.I(36412), IVF.api());

			// The client info shares the command's time and first tick value, and is the second
			// element of the array.
			TQK folderProperties = CreateClientInfo(utcNow, ticks);
			int io2ret = directories.Add(folderProperties);

			return command;
		}

		/// <summary>
		/// 创建iTunes客户端信息
		/// iTunes clientInfo
		/// </summary>
		protected TQK CreateClientInfo(System.DateTime dateTime, long ticks)
		{
			TQK client = new TQK();

            TQK add0 = new TQK();
            client.Add(VZF.I(36479), add0);
            // The same time is stored under two keys.
            add0.Add(VZF.I(36554), dateTime);
            add0.Add(VZF.I(36579), dateTime);
            add0.Add(VZF.I(170167), true);
            add0.I(VZF.I(36606), connection.I.EB);

			TQK io = new TQK();
			client.Add(VZF.I(36498), io);
            io.Add(VZF.I(36822), 0);
            io.Add(VZF.I(36615), false);
            io.Add(VZF.I(36650), false);
            io.Add(VZF.I(36673), 7);
            io.Add(VZF.I(170186), 0);
            io.Add(VZF.I(36694), false);

            RQK currentLibraryModifed = new RQK();
            client.Add(VZF.I(36721), currentLibraryModifed);

            client.I(VZF.I(36393), VZF.I(36523));
            client.Add(VZF.I(36412), ticks);
			return client;
		}

		/// <summary>
		/// 将命令写到设备上
		/// </summary>
		protected void WriteCommandToDevice(OYE deviceSession, string fileName, TQK command)
		{
			// A null command writes nothing. Otherwise it is serialized as XML into the file
			// stream, which the using block closes.
			if (command != null)
			{
				using (HBF stream = deviceSession.EB(fileName))
				{
					command.I(stream, XQK.Xml);
				}
			}
		}

		protected void WriteFileToDevice(OYE deviceSession, string fileName, byte[] value)
		{
			// A null array writes nothing and leaves the file alone. Otherwise the whole array is
			// written and the stream is closed.
			if (value != null)
			{
				using (System.IO.Stream stream = deviceSession.EB(fileName))
				{
					stream.Write(value, 0, ((int)value.LongLength));
				}
			}
		}

		/// <summary>
		/// 等待设备发送设备状态
		/// </summary>
		protected bool WaitDeviceStatusSendedBack()
		{
			// Makes at most two tries. GB is read once, before the loop, and its value holds for
			// both tries.
			int retryTimes = 2;
			bool headlocksFound = InteractiveDevice.GB;
			for (; retryTimes > 0; retryTimes--)
			{
				if (!((QBF)InteractiveDevice).EB)
				{
					// Gives up at once when BB() fails.
					if (!((QBF)InteractiveDevice).BB())
					{
						return false;
					}

					if (headlocksFound)
					{
						// Calls DB.I with the same key PXF uses for its sync-complete handler,
						// then hands the result back in finally, even if BeginDeviceSession
						// throws.
						System.Collections.Generic.ICollection<WYE.SYE.RYE> listener = InteractiveDevice.DB.I(VZF.I(170209));
						try
						{
							return BeginDeviceSession();
						}
						finally
						{
							InteractiveDevice.DB.I(listener);
						}
					}
				}

				try
				{
					return InteractiveDevice.DB(deviceOptions);
				}
				catch (System.Exception ex)
				{
					VPK.I(VZF.I(170232), ex);
					((QBF)InteractiveDevice).CB();
					continue;
				}
			}
			return false;
		}

		public bool IsDeviceConnected(int timeout)
		{
			// Waits up to the given timeout for the device to answer.
			return InteractiveDevice.EB(timeout);
		}

		protected bool IsDeviceConnected()
		{
			return InteractiveDevice.EB();
		}

		protected AGK CreateInteractiveDeviceEjectFinishedTask()
		{
			return InteractiveDevice.FB();
		}

		protected AGK CreateSynchronizingBeginTask()
		{
			return CreateSynchronizingBeginTask(null, WZF.I);
		}

		protected AGK CreateSynchronizingBeginTask(ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			return InteractiveDevice.EB(asyncCompleted, userToken);
		}

		protected bool SetInteractiveDeviceToSyncedState()
		{
			return WaitForInteractiveDeviceToSynced(deviceOptions);
		}

		protected bool WaitForInteractiveDeviceToSynced(FCF syncOption)
		{
			return InteractiveDevice.GB(syncOption);
		}

		protected bool TryDeviceFileMove(string fromPath, FCF syncOption, string toPath)
		{
			return InteractiveDevice.EB(fromPath, syncOption, toPath);
		}

		protected bool TryDeviceFileMove(string fromPath, FCF syncOption, string toPath, TQK command, string message)
		{
			return InteractiveDevice.DB(fromPath, syncOption, toPath, command, message);
		}

		protected bool NotifyDeviceMediaItemRemoved(string libKey, FCF syncOption, int persistentId)
		{
			return InteractiveDevice.EB(libKey, syncOption, persistentId);
		}

		protected bool NotifyDeviceMediaItemAdded(string libKey, FCF syncOption, long pID, long integerTimeStampToNano)
		{
			return InteractiveDevice.DB(libKey, syncOption, pID, integerTimeStampToNano);
		}

		protected bool CreateNewFolder(string newFolderPath, FCF syncOption, int persistentId)
		{
			return InteractiveDevice.DB(newFolderPath, syncOption, persistentId);
		}

		protected bool NotifyDeviceToFinishingDeviceSession(int result)
		{
			return InteractiveDevice.DB(result);
		}

		protected bool EndClientSideDeviceSyncSession(string debugMessage)
		{
			return InteractiveDevice.EB(debugMessage);
		}

		public WYE InteractiveDevice
		{
			// Each read fetches the device on first use and calls CreateTimer, so any wrapper
			// below starts connectivity polling.
			get
			{
				if (interactiveDevice == null)
				{
					interactiveDevice = connection.I;
				}
				CreateTimer();
				return interactiveDevice;
			}
		}

		public XYE DeviceConnection
		{
			get
			{
				return connection;
			}
		}

		/// <summary>
		/// SyncOption always starts as Photo and IsProcessed as false.
		/// </summary>
		protected class NXF
		{
			public System.String DestinationFolder;
			public System.String DestinationPath;
			public FCF SyncOption;
			public System.Boolean CanBeTransferred;
			public System.Int32 Size;
			public System.Boolean IsProcessed;

			public NXF(System.String destinationFolder, System.String destinationPath, System.Boolean canBeTransferred, System.Int32 size)
			{
				DestinationFolder = destinationFolder;
				DestinationPath = destinationPath;
				CanBeTransferred = canBeTransferred;
				Size = size;
				IsProcessed = false;
				SyncOption = FCF.Photo;
			}
		}

		/// <summary>
		/// Maps a storage location name to a sync option. Two names give Media, and any unknown or
		/// null location also falls back to Media.
		/// </summary>
		protected class OXF
		{
			public System.String DestinationFolder;
			public System.Boolean IsFolderExists;
			public System.Int32 Size;
			public System.String ExpectedStorageLocation;
			public FCF ExpectedStorageType;
			public System.Boolean IsNeedTransferringCompleted;

			public OXF(System.String destinationFolder, System.String storageLocation, System.Boolean isFolderExists, System.Int32 size)
			{
				DestinationFolder = destinationFolder;
				ExpectedStorageLocation = storageLocation;
				IsFolderExists = isFolderExists;
				Size = size;
				IsNeedTransferringCompleted = false;
				if (storageLocation != null)
				{
					if (storageLocation == VZF.I(35114) || storageLocation == VZF.I(34555))
					{
						ExpectedStorageType = FCF.Media;
					}
					else if (storageLocation == VZF.I(29758))
					{
						ExpectedStorageType = FCF.Photo;
					}
					else if (storageLocation == VZF.I(34538))
					{
						ExpectedStorageType = FCF.Podcast;
					}
					else if (storageLocation == VZF.I(170289))
					{
						ExpectedStorageType = FCF.Audiobook;
					}
					else
					{
						ExpectedStorageType = FCF.Media;
					}
				}
				else
				{
					ExpectedStorageType = FCF.Media;
				}
			}
		}

		/// <summary>
		/// Collects device packets for one job. Five handlers set a state flag or queue a packet,
		/// then set a shared ManualResetEvent. WaitForDeviceNotifyStatus blocks on that event. The
		/// queue and the event are guarded by __resultLocker.
		/// </summary>
		protected class PXF
		{
			private System.Threading.ManualResetEvent _conditionOfProgressUpdated;
			private readonly System.Object __resultLocker = new System.Object();
			private System.Collections.Generic.Queue<TQK> updatedResultQueue = new System.Collections.Generic.Queue<TQK>();
			private QXF _runningState;
			private System.Boolean _canceled;
			private System.Boolean _isContinuing;
			private System.Boolean _isTransferringCompleted;
			private System.Boolean _isDeviceSessionCompleted;
			private System.Object _resultRegister;
			private System.Object _canceledRegister;
			private System.Object _transferCompletedRegister;
			private System.Object _continuingRegister;
			private System.Object _deviceSessionCompleteRegister;
			private System.Boolean isRegistered;

			public PXF(QXF runningState)
			{
				_runningState = runningState;
			}

			public void ClearResults()
			{
				lock (__resultLocker)
				{
					updatedResultQueue.Clear();
					if (_conditionOfProgressUpdated != null)
					{
						_conditionOfProgressUpdated.Reset();
					}
				}
			}

			public void Register(WYE deviceSerializer)
			{
				// The four state flags are cleared on every call, but handlers attach only once; a
				// null device leaves the object unregistered.
				_canceled = false;
				_isContinuing = false;
				_isTransferringCompleted = false;
				_isDeviceSessionCompleted = false;

				if (!isRegistered)
				{
					if (deviceSerializer != null)
					{
						((QBF)deviceSerializer).DB += InteractiveDevice_OutputStringDebugEvent;
						// Each handle returned by DB.Z is kept so UnRegister can remove that exact
						// handler.
						_resultRegister = deviceSerializer.DB.Z(VZF.I(170308), new WYE.UYE(PacketWatcher_RunningStateChanged));
						_canceledRegister = deviceSerializer.DB.Z(VZF.I(170335), new WYE.UYE(PacketWatcher_Cancel));
						_transferCompletedRegister = deviceSerializer.DB.Z(VZF.I(170209), new WYE.UYE(PacketWatcher_SyncComplete));
						_continuingRegister = deviceSerializer.DB.Z(VZF.I(170360), new WYE.UYE(PacketWatcher_Status));
						_deviceSessionCompleteRegister = deviceSerializer.DB.Z(VZF.I(170381), new WYE.UYE(PacketWatcher_SyncFinishing));
						isRegistered = true;
					}
				}
			}

			private void PacketWatcher_Cancel(System.String s, TQK e)
			{
				lock (__resultLocker)
				{
					// Clears queued packets so the waiter stops, instead of handing out old
					// status.
					_canceled = true;
					updatedResultQueue.Clear();
					if (_conditionOfProgressUpdated != null)
					{
						bool ss = _conditionOfProgressUpdated.Set();
					}
				}
			}

			private void PacketWatcher_Status(System.String s, TQK e)
			{
				lock (__resultLocker)
				{
					// Ends the status wait the same way a cancel does.
					_isContinuing = true;
					updatedResultQueue.Clear();
					if (_conditionOfProgressUpdated != null)
					{
						bool ss = _conditionOfProgressUpdated.Set();
					}
				}
			}

			private void PacketWatcher_SyncComplete(System.String s, TQK e)
			{
				lock (__resultLocker)
				{
					// WaitForDeviceNotifyStatus does not stop on this flag, but
					// IsRunningStateChanged does, so the caller's loop ends.
					_isTransferringCompleted = true;
					updatedResultQueue.Clear();
					if (_conditionOfProgressUpdated != null)
					{
						bool ss = _conditionOfProgressUpdated.Set();
					}
				}
			}

			private void PacketWatcher_SyncFinishing(System.String s, TQK e)
			{
				lock (__resultLocker)
				{
					_isDeviceSessionCompleted = true;
					updatedResultQueue.Clear();
					if (_conditionOfProgressUpdated != null)
					{
						bool ss = _conditionOfProgressUpdated.Set();
					}
				}
			}

			public void Reset()
			{
				UnRegister();
			}

			public void UnRegister()
			{
				// Goes through the job's getter, which may fetch the device and start the timer.
				WYE deviceSerializer = _runningState.InteractiveDevice;
				if (deviceSerializer != null)
				{
					((QBF)deviceSerializer).DB -= InteractiveDevice_OutputStringDebugEvent;
					_runningState.InteractiveDevice.DB.I(_resultRegister);
					_runningState.InteractiveDevice.DB.I(_canceledRegister);
					_runningState.InteractiveDevice.DB.I(_transferCompletedRegister);
					bool unregistered = _runningState.InteractiveDevice.DB.I(_continuingRegister);
					bool unregistered0 = _runningState.InteractiveDevice.DB.I(_deviceSessionCompleteRegister);
				}

				lock (__resultLocker)
				{
					if (_conditionOfProgressUpdated != null)
					{
						// Wakes any blocked waiter. Its loop then rechecks the device and the job
						// before waiting again. The state flags are left as they are.
						bool ss = _conditionOfProgressUpdated.Set();
					}
				}
				isRegistered = false;
			}

			private void InteractiveDevice_OutputStringDebugEvent(System.Object sender, System.EventArgs e)
			{
				lock (__resultLocker)
				{
					if (_conditionOfProgressUpdated != null)
					{
						// Only wakes the waiter so it rechecks connection and job state; no packet
						// is queued.
						bool flag = _conditionOfProgressUpdated.Set();
					}
				}
			}

			private void PacketWatcher_RunningStateChanged(System.String state, TQK value)
			{
				if (value != null)
				{
					lock (__resultLocker)
					{
						TQK clone = value;
						updatedResultQueue.Enqueue(clone);
					}
				}
				// A null packet still wakes the waiter. The property creates the event if no
				// handler has yet.
				bool ss = SynchronizingProgressUpdatedCondition.Set();
			}

			public TQK WaitForDeviceNotifyStatus()
			{
				while (true)
				{
					lock (__resultLocker)
					{
						if (updatedResultQueue.Count > 0)
						{
							TQK clone = updatedResultQueue.Dequeue();
							// The event is reset only once the queue empties, so while packets
							// remain each call returns at once.
							if (updatedResultQueue.Count == 0)
							{
								SynchronizingProgressUpdatedCondition.Reset();
							}
							return clone;
						}
					}

					// Cancel, status and finishing end the wait with null. A sync-complete packet
					// alone does not.
					if (_canceled || _isContinuing || _isDeviceSessionCompleted) break;
					bool runLoop = _runningState.AE;
					if (!runLoop)
					{
						break;
					}

					// Also stops when the device's EB flag is false, instead of waiting forever.
					if (!((QBF)_runningState.interactiveDevice).EB || !SynchronizingProgressUpdatedCondition.WaitOne())
					{
						break;
					}
				}
				return null;
			}

			public System.Boolean IsRunningStateChanged
			{
				get { return _canceled || _isContinuing || _isTransferringCompleted || _isDeviceSessionCompleted; }
			}

			public System.Boolean IsTransferringCompleted
			{
				get { return _isTransferringCompleted; }
			}

			public System.Boolean IsCanceled
			{
				get { return _canceled; }
			}

			public System.Threading.EventWaitHandle SynchronizingProgressUpdatedCondition
			{
				get
				{
					// Created lazily with a double-checked lock; the other handlers only set it if
					// it already exists.
					if (_conditionOfProgressUpdated == null)
					{
						lock (__resultLocker)
						{
							if (_conditionOfProgressUpdated == null)
							{
								_conditionOfProgressUpdated = new System.Threading.ManualResetEvent(false);
							}
						}
					}
					return _conditionOfProgressUpdated;
				}
			}
		}
	}
}
