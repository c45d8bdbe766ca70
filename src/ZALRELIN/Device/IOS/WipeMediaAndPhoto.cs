using System;
using System.IO;

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// 清除媒体文件
	/// </summary>
	public class WipeMedia
	{
		private SmartDevice m_device;
		
		public WipeMedia(SmartDevice dev)
		{
			m_device = dev;
		}
		
		/// <summary>
		/// 清除所有的的媒体文件
		/// </summary>
		public bool DelAllMedia(IProgress progress)
		{
			bool rs = true;
			try
			{
                // 清除iTunesControl/iTunes/ArtworkCache目录中的文件
				if(m_device.GetAvailableDisk() > 0)
				{
					// Runs only when GetAvailableDisk reports free space.
					m_device.FileSystem.DeleteDirectory("iTunes_Control/Artwork/Cache",true);
				}
                
                // 清除iTunes_Control/iTunes/iTunesCDB
                string strCDB = "iTunes_Control/iTunes/iTunesCDB";
                m_device.FileSystem.DeleteFile(strCDB,false);
                
                // 清除iTunesControl/iTunes/iTunesSD
                string strItunes_CDB = "iTunes_Control/iTunes/iTunesSD";
                m_device.FileSystem.DeleteFile(strItunes_CDB,false);
                
                // 清除iTunesControl/Artwork/100F
                string strItunes_Artwork = "iTunes_Control/Artwork/100F";
                // Each DeleteDirectory result captured in this method is never read, so a failed
                // delete does not change the return value.
                bool del_control_artwork = m_device.FileSystem.DeleteDirectory(strItunes_Artwork,true);
                
                // 清除iTunes_Control/Device/iTunes/iTunesArtwork/DC
                string strItunes_Device = "iTunes_Control/Device/iTunes/iTunesArtwork/DC";
                bool del_control_device = m_device.FileSystem.DeleteDirectory(strItunes_Device,true);
                
                // 清除iTunesControl/Ringtones
                string strItunes_Ringtone = "iTunes_Control/Ringtones";
                m_device.FileSystem.DeleteDirectory(strItunes_Ringtone,true);
                
                // 清除Videos
                string strItunes_Vedio = "Videos";
                bool del_control_vedio = m_device.FileSystem.DeleteDirectory(strItunes_Vedio,true);
                
                string strMusic = "iTunes_Control/Music";
                if(m_device.FileSystem.DirectoryExists(strMusic))
				{
					string[] aryMusic = m_device.FileSystem.GetFiles(strMusic, FileType.File);
					if(aryMusic.Length != 0)
					{
						foreach (var fileName in aryMusic) 
						{
							//判断文件是否为Garbege,是则不删除
							if(!fileName.Contains(Constants.SkipGarbege))
							{
								bool del_control_music = m_device.FileSystem.DeleteFile(fileName,false);
							}
						}
					}
					else
					{
						rs = true;
					}
				}
                else
                {
                    // Recreates the Music folder so it exists even when it was missing before the
                    // wipe.
                    m_device.FileSystem.CreateDirectory(strMusic);
                }
                
                progress.OnProgress(50);
                
                string strCustompicture = "iTunes_Control/iTunes/Custompicture";
                bool del_control_picture = m_device.FileSystem.DeleteDirectory(strCustompicture,true);
				// After the recursive delete the folder should be gone; if it is still there and
				// holds files, the wipe stops with false and skips later steps and progress
				// reports.
				if (m_device.FileSystem.DirectoryExists(strCustompicture))
				{
					string[] aryCustome = m_device.FileSystem.GetFiles(strCustompicture, FileType.File);
					if(aryCustome.Length != 0)
					{
						// Returning early leaves the progress at 50 and the library folder
						// untouched.
						return false;
					}
					else
					{
						rs = true;
					}
				}
				else
				{
					m_device.FileSystem.CreateDirectory(strCustompicture);
				}
                
                progress.OnProgress(70);
                
                //清除iTunesControl/iTunes下的媒体库文件
				{
					string strLibraryPath = "iTunes_Control/iTunes";
                    
					// Deletes the whole iTunes folder, which also removes iTunesCDB, iTunesSD and
					// Custompicture handled above.
					m_device.FileSystem.DeleteDirectory(strLibraryPath,true);
					if(m_device.FileSystem.DirectoryExists(strLibraryPath))
					{
						string[] arrLibrary = m_device.FileSystem.GetFiles(strLibraryPath, FileType.File);
						if(arrLibrary.Length != 0)
						{
							return false;
						}
						else
						{
							rs = true;
						}
					}
					else
					{
						m_device.FileSystem.CreateDirectory(strLibraryPath);
					}
				}
                
                progress.OnProgress(100);
			}
			catch(Exception e)
			{
				// Any exception, including a null progress, is logged and turns the result into
				// false instead of propagating.
				Loger.WriteLine("The last data clear action has a exception:" + e.Message,LogerLevel.Error);
				rs = false;
			}

			return rs;
		}
	}
	
	/// <summary>
    /// 销毁照片
    /// </summary>
	public class WipePhoto
	{
		private SmartDevice m_device;
		public WipePhoto(SmartDevice dev)
		{
			m_device = dev;
		}
		
		/// <summary>
		/// Wipes camera photos and their artwork, returning false when a folder still holds files
		/// after deletion or an exception occurs, and true otherwise.
		/// </summary>
		public bool DelAllPhoto(IProgress progress)
		{
			bool rs = true;
			try
			{
				string strDCIM = "DCIM";
                string strItunes_Artwork = "iTunes_Control/Artwork/100F";
                string strItunes_Device = "iTunes_Control/Device/iTunes/iTunesArtwork/DC";
                string strCDB = "iTunes_Control/iTunes/iTunesCDB";
                string strItunes_CDB = "iTunes_Control/iTunes/iTunesSD";
                string strCustompicture = "iTunes_Control/iTunes/Custompicture";
                
				// The library files are removed first, before the photo folders, without checking
				// the result.
				m_device.FileSystem.DeleteFile(strCDB,false);
				m_device.FileSystem.DeleteFile(strItunes_CDB,false);
                m_device.FileSystem.DeleteDirectory(strCustompicture,true); 
                
                //清除DCIM目录下内容
				m_device.FileSystem.DeleteDirectory(strDCIM,true);
				// Same pattern as for media: delete recursively, fail if files remain, otherwise
				// make sure an empty folder exists.
				if(m_device.FileSystem.DirectoryExists(strDCIM))
				{
					var ary = m_device.FileSystem.GetFiles(strDCIM, FileType.File);
					if(ary.Length != 0)
					{
						// Stops before Artwork/100F and DC are touched, so progress stays below
						// 30.
						return false;
					}
					else
					{
						rs = true;
					}
				}
				else
				{
					m_device.FileSystem.CreateDirectory(strDCIM);
				}
				
				progress.OnProgress(30);
				
				//iTunesControl/Artwork/100F
				{
					m_device.FileSystem.DeleteDirectory(strItunes_Artwork,true);
					if(m_device.FileSystem.DirectoryExists(strItunes_Artwork))
					{
						var ary = m_device.FileSystem.GetFiles(strItunes_Artwork, FileType.File);
						if(ary.Length != 0)
						{
							return false;
						}
						else
						{
							rs = true;
						}
					}
					else
					{
						// The create result is not checked, so a folder that could not be
						// recreated still counts as success.
						bool create_f_result = m_device.FileSystem.CreateDirectory(strItunes_Artwork);
					}
				}
				
				progress.OnProgress(50);
                
                //iTunesControl/Device/iTunes/iTunesArtwork/DC
				{
					m_device.FileSystem.DeleteDirectory(strItunes_Device,true);
					if(m_device.FileSystem.DirectoryExists(strItunes_Device))
					{
						var ary = m_device.FileSystem.GetFiles(strItunes_Device, FileType.File);
						if(ary.Length != 0)
						{
							return false;
						}
						else
						{
							rs = true;
						}
					}
					else
					{
						bool create_d_result = m_device.FileSystem.CreateDirectory(strItunes_Device);
					}
				}
                
                // Reached only when DCIM, 100F and DC are all empty or recreated.
                progress.OnProgress(100);

			}
			catch(Exception e)
			{
				Loger.WriteLine("The last Photo clear action has a exception:" + e.Message,LogerLevel.Error);
				rs = false;
			}
			return rs;
		}
	}
}
