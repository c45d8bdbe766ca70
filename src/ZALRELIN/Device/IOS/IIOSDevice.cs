/*
 * Declares shared iOS device types: a read-only device information interface extending
 * IIOSDeviceBaseInfo, and a media interface adding sync source, sync state and sync id. It also
 * declares error code enums for files and backups, an audio category enum, and a handler delegate
 * for backed-up file events.
 */
namespace ZALRELIN.Device.IOS {
	using System;
	using System.Xml.Serialization;
	using ZALRELIN.Device.IOS.Protocols;
	using ZALRELIN.Common;
	using ZALRELIN.Device.Base;
	using ZALRELIN.Device;

	/// <summary>
	/// Marked as flags, though only one value is defined.
	/// </summary>
	[Flags]
	public enum FileErrorCode {
		PCDiskLowerSpace = 0x0101,
	};

	internal delegate void BackupedFilesEventHandler (object sender, BackupedFilesEventArgs e);

	public interface IIOSDeviceInfo : IIOSDeviceBaseInfo {
		AMDevice BaseDevice { get; }
		IOSDeviceClassType DeviceClassType { get; }
		bool Jailbreaked { get; }
		bool PasswordProtected { get; }
		string MiniTunesVersion { get; }
		string BuildVersion { get; }
		bool FindMyiPhone { get; }
		bool BackupWillEncrypt { get; }
		string ModelNumber { get; }
		TimeSpan TimeZoneOffset { get; }
		bool SupportsAirTraffic { get; }
		bool HomeVideosSupported { get; }
		bool iTunesUSupported { get; }
		bool TVShowRentalsSupported { get; }
		bool VoiceMemosSupported { get; }
		bool TelephonyCapability { get; }
		bool Ringtones { get; }
		bool CustomerRingtones { get; }
		string TwoLetterRegionName { get; }
	}

	/// <summary>
	/// Normal is zero, Unknown is -1, and every specific failure is a further negative value.
	/// </summary>
	internal enum AppleBackupErrorCode {
		Unknown = -1,
		Normal = 0,
		OnlyALockdownDeviceIdentifierIsSupported = -2,
		ErrorAttachingToDevice = -19,
		UUIDInvalid = -20,
		PasswordError = -31,
		NoBackupExists = -32,
		DeviceIsLocked = -35,
		DiskIsFull = -36,
		FindMyiPhone = -37
	}

	internal enum AudioCategoryType : int {
		Album,
		Artist,
		Genre
	}

	public interface IIOSMedia : IPlayableMedia, IMedia {
		SyncSource Source { get; }
		bool IsSynced { get; }
		long SyncId { get; }
	}
}
