/*
 * Runs a sync session with a device through AirTrafficHost and turns its message stream into
 * replies that callers can wait on. Start seeds Create with the first 104 bytes of the prefs file
 * on the device file system, or with the serialized default struct when that file is absent. Once
 * Create succeeds, ReadDataProc runs on a pool thread and hands every message from GetMessage to
 * each registered WaitTask. Callers register a task, send a request, then block on the task until
 * the reader completes it or the wait times out. Stop clears started, which ends the reader loop,
 * and Dispose stops the session and then finishes the native host.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Serialization;
using A;
using System.Diagnostics;

namespace ZALRELIN.Device.IOS.COM
{
	public partial class AirTraff:IDisposable
	{
		/// <summary>
		/// Device-side path whose first sizeof(uint)*26 = 104 bytes become the Create payload when
		/// the file exists.
		/// </summary>
		public const string	ITUNESPREFS_FILENAME = "/iTunes_Control/iTunes/iTunesPrefs";
		/// <summary>
		/// Milliseconds CreateAirTraff waits for the "SyncAllowed" reply.
		/// </summary>
		const int CreateXpcConnection_Timeout = 2000;
		/// <summary>
		/// Created lazily by CreateAirTraff and reused across Stop/Start cycles; only Dispose sets
		/// it back to null, after Finish.
		/// </summary>
		AirTrafficHost AirTraffHandle;
		/// <summary>
		/// Device uuid, checked non-empty in the constructor and passed to Create.
		/// </summary>
		string deviceHandle;
		IFileSystem fileSystem;
		/// <summary>
		/// Loop condition of ReadDataProc and the gate for every Send method; set true before the
		/// reader is queued so the loop does not exit at once.
		/// </summary>
		bool started=false;
		/// <summary>
		/// Debug log folder, assigned only when the Debug level flag is on.
		/// </summary>
		string AirLoger;
		bool isDisposed;
		int timeout;

		/// <summary>
		/// Sequential with Pack=1, so the fields sit back to back with no padding and add up to 125
		/// bytes, which clears the 104-byte minimum checked in Start.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct AirTraffStruct
		{
			public UInt32 length;
			public UInt32 DictionaryData;
			public byte clientIdentifierSet;
			public byte needsToRebindFromBackup;
			public byte didRestoreDatabaseFromMergeBackup;
			public byte disableAirTraffBuiltinPush;
			public ulong createEpoch1;
			public ulong createEpoch2;
			public byte game;
			public byte movie;
			public byte music;
			public byte podcast;
			public ushort movieCount;
			public byte obsoleteTV;
			public ushort tvShowCount;
			public ulong fileSize;
			public UInt32 moviesFileSize;
			public byte ringtone;
			public UInt16 ringtoneCount;
			public byte camera;
			public UInt16 assetCount;
			public byte invited;
			public UInt64 musicFileSize;
			public UInt64 podcastsFileSize;
			public byte book;
			public byte app;
			public UInt64 ringtonesFileSize;
			public UInt32 obsoletePhotoFileSize;
			public UInt16 obsoletePhotoCount;
			public byte syncLib;
			public byte voiceMemo;
			public byte audiobook;
			public UInt32 audiobookCount;
			public byte iTunesU;
			public UInt64 booksFileSize;
			public UInt16 bookCount;
			public UInt16 appCount;
			public UInt64 appsFileSize;
			public UInt64 voiceMemosFileSize;
			public byte reserved;

			/// <summary>
			/// Fields not listed in the initializer keep their zero default; the header and epoch
			/// constants are passed to Create exactly as written.
			/// </summary>
			public static AirTraffStruct Default
			{
				get
				{
					return new AirTraffStruct()
					{
						length=0x74707266,
						DictionaryData=0x160001,
						clientIdentifierSet=0x01,
						needsToRebindFromBackup=0x01,
						didRestoreDatabaseFromMergeBackup=0x00,
						disableAirTraffBuiltinPush=0x01,
						createEpoch1=7922087075060153240UL,
						createEpoch2=15444088864504619533UL,
						game=0x00,
						movie=0x00,
						music=0x00,
						podcast=0x00,
						movieCount=0x0000,
						obsoleteTV=0x00,
						tvShowCount=0x0000,
						fileSize=0x0000000000000000,
						moviesFileSize=0x00000000,
						ringtone=0x00,
						ringtoneCount=0x0000,
						camera=0x00,
						assetCount=0x0000,
						invited=0x00,
						musicFileSize=0x0000000000000000,
						podcastsFileSize=0x0000000000000000,
					};
				}
			}
		}
		
		/// <summary>
		/// Shared by caller threads that register or unregister tasks and by the reader thread that
		/// dispatches to them; every access locks on the list itself.
		/// </summary>
		List<WaitTask> _waitTasks=new List<WaitTask>();

		/// <summary>
		/// The debug folder is created before the argument check runs. A null or empty uuid, or a
		/// null fileSystem, then raises ArgumentNullException.
		/// </summary>
		public AirTraff(IFileSystem fileSystem,string uuid)
		{
			if(Loger.LogerLevel.HasFlag(LogerLevel.Debug))
			{
				AirLoger=Path.Combine(IOSConfig.LocalTempPath,uuid+"/Air");
				
				if(!Directory.Exists(AirLoger))
				{
					var info=Directory.CreateDirectory(AirLoger);
				}
			}

			if(string.IsNullOrEmpty(uuid)||(fileSystem==null))
			{
				throw new ArgumentNullException("DeviceHandle UniqueDeviceId");
			}

			this.deviceHandle=uuid;
			this.fileSystem=fileSystem;
			isDisposed=false;
		}

		public bool IsStart
		{
			get
			{
				return started;
			}
		}

		object syncRoot=new object();

		public object SyncRoot
		{
			get
			{
				return syncRoot;
			}
		}

		/// <summary>
		/// isDisposed makes repeated calls no-ops. Stop runs first so the reader loop is told to
		/// end before Finish is called. Any exception from Finish is swallowed, and the handle is
		/// nulled in every case.
		/// </summary>
		public void Dispose()
		{
			if(!isDisposed)
			{
				isDisposed=true;

				bool stop=Stop();
				
				try
				{
					if(AirTraffHandle!=null)
					{
						AirTraffHandle.Finish();
					}
				}
				catch
				{
				}
				finally
				{
					AirTraffHandle=null;
				}
			}
		}

		public bool Start()
		{
			//Start AirTraff, First Start must get airtraff data from iTunesPrefs file
			if(!fileSystem.FileExists(ITUNESPREFS_FILENAME))
			{
				// Fallback payload used when the prefs file is missing.
				byte[] data=Struct_Transform.StructToBytes(AirTraffStruct.Default);

				// Start refuses the session when the serialized default is shorter than 26 uints
				// (104 bytes).
				if(data.Length<sizeof(uint)*26)
				{
					started=false;
					return false;
				}

				return CreateAirTraff(data);
			}
			else
			{
				using(var sr=fileSystem.Open(ITUNESPREFS_FILENAME,OpenMode.ReadOnly))
				{
					// Only this fixed 104-byte prefix of the file is read and passed on.
					byte[] data=new byte[sizeof(uint)*26];
					int read=sr.Read(data,0,data.Length);

					return CreateAirTraff(data);
				}
			}
		}

		/// <summary>
		/// The "SyncAllowed" task is registered before Create, so a reply that comes in as soon as
		/// the reader starts cannot be missed. The finally block unregisters it on every path:
		/// success, timeout, failed Create or an exception. Because CmdWait.DoCommand returns true,
		/// a completed handshake gives true.
		/// </summary>
		bool CreateAirTraff(byte[] data)
		{
			if(AirTraffHandle==null)
			{
				AirTraffHandle=new AirTrafficHost();

				if(AirTraffHandle==null)
				{
					throw new InvalidOperationException();
				}
			}

			WaitTask task=new CmdWait("SyncAllowed");

			RegisterWait(task);

			try
			{
				// Create reports success as 0; any other value is logged and leaves started false.
				if(AirTraffHandle.Create(
					deviceHandle,
					data,data.Length
					)==0)
				{
					started=true;
					// The reader loop must run before waiting, since only it completes the task.
					// WaitOne here is bounded by CreateXpcConnection_Timeout; without "SyncAllowed" the session is stopped.
					ThreadPool.QueueUserWorkItem(ReadDataProc);
					if(!task.WaitOne(CreateXpcConnection_Timeout))
					{
						// On timeout Stop clears started, so the reader that was already queued
						// leaves its loop.
						Stop();
						return false;
					}

					return task.Result;
				}
				else
				{
					Loger.WriteLine("iAirTraff Start Error",LogerLevel.Error);
				}
			}
			finally
			{
				UnRegisterWait(task);
			}

			started=false;
			return false;
		}

		/// <summary>
		/// Acts only while started is true; otherwise it returns false, and SafeRequestSync treats
		/// that as a failed restart. started is cleared before Destroy, so the reader exits once
		/// its current GetMessage returns. The method returns true whenever a session was running,
		/// even if Destroy fails or throws.
		/// </summary>
		public bool Stop()
		{
			if(started)
			{
				try
				{
					started=false;
					int Ret=AirTraffHandle.Destroy();
					if(Ret!=0)
					{
						Loger.WriteLine("iAirTraff Stop Error",LogerLevel.Error);
						return true;
					}

					return true;
				}
				catch(Exception err)
				{
					Loger.WriteLine("iAirTraff Stop Error: "+err.Message,LogerLevel.Error);
				}
				started=false;
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// started is checked only at the top of each pass. The lock is held for the whole
		/// dispatch, so RegisterWait and UnRegisterWait block until every task has seen the
		/// message, and the list cannot change during the foreach.
		/// </summary>
		void ReadDataProc(object o)
		{
			while(started)
			{
				NSDictionary command=GetMessage();

				lock(_waitTasks)
				{
					foreach(var task in _waitTasks)
					{
						task.DoWork(command);
					}
				}
			}
		}

		/// <summary>
		/// Waits up to 5000 ms for "ReadyForSync". A fresh CmdWait starts with Result false, so a
		/// timeout returns false unless the reply arrives before Result is read. A -1 from
		/// SendSyncRequest unregisters the task and throws AppleInterfaceException. When the
		/// session is not started it returns false.
		/// </summary>
		public bool RequestSync(AirTraffType type)
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					CmdWait task =new CmdWait("ReadyForSync");

					RegisterWait(task);

					if(AirTraffHandle.SendSyncRequest(type)!=-1)
					{
						if(!task.WaitOne(5000))
						{
							UnRegisterWait(task);
							return task.Result;
						}
						else
						{
							UnRegisterWait(task);
							return task.Result;
						}
					}
					else
					{
						UnRegisterWait(task);
						Loger.WriteLine("IAirTraff SendSyncRequest",LogerLevel.Error);
						throw new AppleInterfaceException("IAirTraff SendSyncRequest");
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Starts the session if needed. If the first RequestSync returns false, it restarts once
		/// (Stop, then Start) and retries. For example, a timed-out request gives Stop true, a new
		/// Start, and a second request whose result is returned. The exception from a failed send
		/// becomes false.
		/// </summary>
		public bool SafeRequestSync(AirTraffType type)
		{
			if(!IsStart)
			{
				if(!Start())
				{
					return false;
				}
				else
				{
					if(!IsStart)
					{
						return false;
					}
				}
			}

			try
			{
				if(!RequestSync(type))
				{
					if(!Stop())
					{
						return false;
					}

					if(!Start())
					{
						return false;
					}

					if(!IsStart)
					{
						return false;
					}

					if(!RequestSync(type))
					{
						return false;
					}
				}

				return true;
			}
			catch(AppleInterfaceException)
			{
				return false;
			}
		}

		public bool SendAssetMetricsRequest()
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					// IntPtr.Zero is passed as the only argument; -1 from the host means failure.
					return AirTraffHandle.SendAssetMetricsRequest(IntPtr.Zero)!=-1;
				}
			}

			return false;
		}

		public bool SendMetadataSyncFinished(AirTraffType type)
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					if(AirTraffHandle.SendMetadataSyncFinish(type)!=-1)
					{
						return true;
					}
					else
					{
						Loger.WriteLine("IAirTraff SendMetadataSyncFinished",LogerLevel.Error);
						return false;
					}
				}
			}
			return false;
		}

		public bool SendFileProgress(string pid,AirTraffType type,double progress)
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					if(AirTraffHandle.SendFileProgress(pid,type,progress)!=-1)
					{
						return true;
					}
					else
					{
						Loger.WriteLine("IAirTraff SendFileProgress",LogerLevel.Error);
						return false;
					}
				}
			}
			return false;
		}

		public bool SendAssetCompleted(string pid,AirTraffType type,string path)
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					if(AirTraffHandle.SendAssetCompleted(pid,type,path)!=-1)
					{
						return true;
					}
					else
					{
						Loger.WriteLine("IAirTraff SendAssetCompleted",LogerLevel.Error);
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The host call takes the id first and the type second, the reverse of this method's
		/// parameters.
		/// </summary>
		public bool SendFileError(AirTraffType type,string id)
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					if(AirTraffHandle.SendFileError(id,type)!=-1)
					{
						return true;
					}
					else
					{
						Loger.WriteLine("IAirTraff SendFileError",LogerLevel.Error);
						return false;
					}
				}
			}
			return false;
		}

		public bool SendPowerAssertion(AirTraffType type)
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					if(AirTraffHandle.SendPowerAssertion(type)!=-1)
					{
						return true;
					}
					else
					{
						Loger.WriteLine("IAirTraff SendPowerAssertion",LogerLevel.Error);
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The host writes the result into an unmanaged buffer of size bytes. It is copied into
		/// managed memory before FreeCallerInputBuffer releases it. Any exception, including one
		/// from a null Ptr at Ptr.Length, is logged and gives cig null and false.
		/// </summary>
		public bool CalcHashCig(byte[] Ptr,out byte[] cig)
		{
			if(started)
			{
				if(AirTraffHandle!=null)
				{
					try
					{
						IntPtr outRef;
						int size;
						
						if(AirTraffHandle.CalcHashCig(Ptr,Ptr.Length,out outRef,out size)==0)
						{
							byte[] dataCig=new byte[size];
							Marshal.Copy(outRef,dataCig,0,size);
							
							cig=new byte[dataCig.Length];
							
							Array.Copy(dataCig,cig,cig.Length);

							AirTraffHandle.FreeCallerInputBuffer(outRef);
							
							return true;
						}
						else
						{
							Loger.WriteLine("IAirTraff CalcHashCig",LogerLevel.Error);
						}
					}
					catch(Exception)
					{
						Loger.WriteLine("IAirTraff CalcHashCig exception maybe new iTunes",LogerLevel.Error);
					}
				}
			}
			
			cig=null;
			return false;
		}

		/// <summary>
		/// Reset runs under the list lock before Add, so a reused task cannot report an earlier
		/// completion. Reset leaves the previous Result value unchanged.
		/// </summary>
		public void RegisterWait(WaitTask task)
		{
			lock(_waitTasks)
			{
				task.Reset();
				_waitTasks.Add(task);
			}
		}

		/// <summary>
		/// Remove returns false for a task that is not in the list, so unregistering twice does
		/// nothing.
		/// </summary>
		public void UnRegisterWait(WaitTask task)
		{
			lock(_waitTasks)
			{
				bool b=_waitTasks.Remove(task);
			}
		}
	}
}
