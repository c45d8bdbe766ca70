/*
 * Reads and edits an address book kept in local SQLite files, one holding contacts, groups,
 * stores, multi-value properties and labels and one holding pictures, and hands results out as the
 * small info classes of this namespace. Every public call opens its own SqliteHelper on the path
 * it needs, so no connection is shared between calls. Edits that take a progress call SuspendSync,
 * queue an OperationInfo, run their SQL and end in PerformSync; when the outermost PerformSync
 * brings the counter back to zero with work queued, the device's ReplaceDatabase runs once and
 * each queued progress gets FireComplete. The Begin add methods insert placeholder rows without
 * queuing anything, and the matching Edit methods are the ones here that fill in their values.
 * Multi-value labels and entry keys are stored as 1-based positions into lookup tables, which the
 * private helpers translate to and from text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using ZALRELIN.Common.Data;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.IOS.SmartPhone
{
	/// <summary>
	/// Holds no cached contact data: besides the suspend counter, the operation queue and the
	/// built-in label list, everything is read fresh from the database on each call.
	/// </summary>
	public class ContactDB: IContactDB, IBatchDB
	{
		#region Inner Class
		class Constant
		{
			#region ContactBP Constant

			public static string CreateNewContactSql = @"INSERT INTO ABPerson ([StoreID],[Birthday],[Organization],[CreationDate],[Department],[Last],[LastPhonetic],[First],[FirstPhonetic],[JobTitle],[Middle],[Nickname],[Note],[Prefix],[Suffix]) Values (@StoreID,@Birthday,@Company,@CreateTime,@Department,@FamilyName,@FamilyPronunciation,@GivenName,@GivenPronunciation,@JobTitle,@MiddleName,@NickName,@Notes,@Prefix,@Suffix);SELECT Max(ROWID) as id From ABPerson;";
			public static string EditContactSql = @"UPDATE ABPerson SET [StoreID]=@StoreID,[Birthday]=@Birthday,[Organization]=@Company,[CreationDate]=@CreateTime,[Department]=@Department,[Last]=@FamilyName,[LastPhonetic]=@FamilyPronunciation,[First]=@GivenName,[FirstPhonetic]=@GivenPronunciation,[JobTitle]=@JobTitle,[Middle]=@MiddleName,[Nickname]=@NickName,[Note]=@Notes,[Prefix]=@Prefix,[Suffix]=@Suffix WHERE [ROWID]=@contactId";
			/// <summary>
			/// Removes the person, their group memberships, their multi-value entries and their
			/// multi-values. The entry delete matches parent_id against every UID of the contact's
			/// ABMultiValue rows.
			/// </summary>
			public static string DeleteContactSql = @"DELETE FROM ABPerson WHERE [ROWID]=@contactId;DELETE FROM ABGroupMembers WHERE [member_id]=@contactId;DELETE FROM ABMultiValueEntry WHERE parent_id IN (SELECT UID FROM ABMultiValue WHERE record_id=@contactId);DELETE FROM ABMultiValue WHERE record_id=@contactId;";
			/// <summary>
			/// COUNT(*) always yields one row, so GetCount gets a number even for an empty table.
			/// </summary>
			public static string GetContactPropertyTotal = @"SELECT COUNT(*) as totalCount FROM ABPerson";
			/// <summary>
			/// Aliases rename columns for the readers: First becomes GivenName, Last familyName,
			/// Organization company, Note notes. StoreID is selected twice, as account and as
			/// storeId.
			/// </summary>
			public static string GetContactPropertySql = @"Select [ROWID] as id,[StoreID] as account,[First] as GivenName,[Middle] as middleName,[Last] as familyName "
									   + @",[CreationDate] as createTime,[ModificationDate] as modifyTime,[Prefix] as prefix,[Suffix] as suffix,[FirstPhonetic] as givenPronunciation"
									   + @",[LastPhonetic] as familyPronunciation,[MiddlePhonetic] as middlePronunciation,[Note] as notes,[Nickname] as nickname,[JobTitle] as jobTitle"
									   + @",[Organization] as company,[Department] as department, [Birthday] as birthday,[StoreID] as storeId FROM ABPerson ";
			public static string GetContactPropertySingleSql = @"Select [ROWID] as id,[StoreID] as account,[First] as GivenName,[Middle] as middleName,[Last] as familyName "
									   + @",[CreationDate] as createTime,[ModificationDate] as modifyTime,[Prefix] as prefix,[Suffix] as suffix,[FirstPhonetic] as givenPronunciation"
									   + @",[LastPhonetic] as familyPronunciation,[MiddlePhonetic] as middlePronunciation,[Note] as notes,[Nickname] as nickname,[JobTitle] as jobTitle"
									   + @",[Organization] as company,[Department] as department, [Birthday] as birthday,[StoreID] as storeId FROM ABPerson WHERE [ROWID]=@id";
			public static string GetGroupsTotal = @"SELECT COUNT(*) as totalCount FROM ABGroup";
			public static string GetGroupsSql = @"Select [ROWID] as id,[Name] as name,[StoreID] as storeId FROM ABGroup ";
			public static string GetGroupsPropertySql = @"Select [ROWID] as id,[Name] as name,[StoreID] as storeId FROM ABGroup WHERE [ROWID]=@id";
			/// <summary>
			/// Writes both Name and StoreID; EditGroup is the only method here that sets a group's
			/// store.
			/// </summary>
			public static string EditGroupPropertySql = @"UPDATE ABGroup SET [Name]=@name,[StoreID]=@storeId WHERE [ROWID]=@id";
			public static string DeleteGroupSql = @"Delete FROM ABGroup WHERE [ROWID]=@id";
			/// <summary>
			/// The group starts with an empty name; the trailing SELECT returns the highest ROWID
			/// as the new group's id.
			/// </summary>
			public static string CreateGroupSql = @"INSERT INTO ABGroup ([NAME]) Values ('');SELECT Max(ROWID) as id From ABGroup;";
			public static string GetGroupMembersTotalSql = @"Select COUNT(*) as totalCount FROM ABGroupMembers  WHERE [Group_id]={0}";
			/// <summary>
			/// {0} is the group id; each row is one member's contact ROWID.
			/// </summary>
			public static string GetGroupMembersSql = @"Select [member_id] as id FROM ABGroupMembers  WHERE [Group_id]={0}";
			public static string AddGroupMemberSql = @"INSERT INTO ABGroupMembers  ([group_id],[member_id]) VALUES (@groupId,@memberId)";
			public static string DeleteGroupMemberSql = @"DELETE FROM ABGroupMembers WHERE [group_id]=@groupId AND [member_id]=@memberId";
			/// <summary>
			/// Name is selected twice, once as name and once as service, so a store's service text
			/// is its name. SyncData comes back under the alias sync.
			/// </summary>
			public static string GetStoreSql = @"Select [ROWID] as id,[Name] as name,[Name] as service,[SyncData] as sync FROM ABStore";
			/// <summary>
			/// Here SyncData comes back under the alias syncData; GetStore looks it up as SyncData.
			/// </summary>
			public static string GetStoreWithIdSql = @"Select [ROWID] as id,[Name] as name,[Name] as service,[SyncData] as syncData FROM ABStore WHERE [ROWID]={0} ";
			public static string GetPicturePropertySql = @"Select [crop_X] as cropX,[crop_Y] as cropY,[crop_Width] as cropWidth,[data] as fullImage FROM ABFullSizeImage WHERE [record_id]={0}";
			/// <summary>
			/// Picks only the thumbnail row with the largest ROWID for the record, so a record with
			/// several thumbnails yields one.
			/// </summary>
			public static string GetSmallPicturePropertySql = @"SELECT * FROM ABThumbnailImage WHERE ROWID =( Select MAX(ROWID) FROM ABThumbnailImage WHERE [record_id]={0})";
			/// <summary>
			/// Joins that single thumbnail row to every full-size row of the same record_id, so a
			/// record with two full-size rows yields two result rows.
			/// </summary>
			public static string GetPicturePropertyComplxSql = @"SELECT ABFullSize.[crop_X] as cropX,ABFullSize.[crop_Y] as cropY,ABFullSize.[crop_Width] as cropWidth,ABFullSize.[data] as fullImage,ABThum.[data] as ThumbnailImage FROM ABThumbnailImage ABThum join ABFullSizeImage ABFullSize On ABThum.[record_id]=ABFullSize.[record_id] WHERE ABThum.ROWID =( Select MAX(ROWID) FROM ABThumbnailImage WHERE [record_id]={0})";
			/// <summary>
			/// Used by BeginAddPicture with zero crop values and NULL data; EditPictureFullImageSql
			/// then overwrites them.
			/// </summary>
			public static string AddPictureFullImageSql = @"INSERT INTO ABFullSizeImage ([record_id],[crop_x],[crop_y],[crop_width],[data]) Values (@record_id,@crop_x,@crop_y,@crop_width,@data)";
			public static string AddPictureThumbnailImageSql = @"INSERT INTO ABThumbnailImage ([record_id],[format],[derived_from_format],[data]) Values (@record_id,@format,@derived_from_format,@data)";
			/// <summary>
			/// Updates every full-size row with this record_id; it inserts nothing, so a record
			/// with no row is left without one.
			/// </summary>
			public static string EditPictureFullImageSql = @"UPDATE ABFullSizeImage SET [crop_x]=@crop_x,[crop_y]=@crop_y,[crop_width]=@crop_width,[data]=@data WHERE [record_id]=@record_id";
			public static string DeletePictureFullImageSql = @"DELETE FROM ABFullSizeImage WHERE [record_id]=@record_id";
			/// <summary>
			/// Like the full-size update, this touches existing rows only and sets format and
			/// derived format along with the data.
			/// </summary>
			public static string EditPictureThumbnailImageSql = @"UPDATE ABThumbnailImage SET [format]=@format,[derived_from_format]=@derived_from_format,[data]=@data WHERE [record_id]=@record_id";
			public static string DeletePictureThumbnailImageSql = @"DELETE FROM ABThumbnailImage WHERE [record_id]=@record_id";
			
			/// <summary>
			/// Creates a multi-value row with only property, identifier and record id; label and
			/// value stay empty until EditPropertySql writes them.
			/// </summary>
			public static string AddPropertySql = @"INSERT INTO ABMultiValue ([property],[identifier],[record_id]) VALUES (@property,@identifier,@recordId)";
			/// <summary>
			/// Returns every row of one contact and kind; callers filter by identifier themselves
			/// when they need one row.
			/// </summary>
			public static string GetPropertySql = @"SELECT [property] as property,[identifier] as identifier,[label] as label,[value] as value FROM ABMultiValue WHERE [record_id]=@recordId AND [property]=@property";
			public static string EditPropertySql = @"UPDATE ABMultiValue  SET [Label]=@label,[Value]=@value WHERE [record_id]=@recordId AND [property]=@property AND [identifier]=@identifier";
			/// <summary>
			/// UID is the value that ABMultiValueEntry rows carry as parent_id, which links
			/// sub-properties to their property.
			/// </summary>
			public static string GetPropertyIdSql = @"SELECT [UID] as propertyId FROM ABMultiValue WHERE [record_id]=@recordId AND [property]=@property AND [identifier]=@identifier";
			public static string DeletePropertySql = @"DELETE FROM ABMultiValue WHERE [record_id]=@recordId AND [property]=@property AND [identifier]=@identifier";
			/// <summary>
			/// The label column of ABMultiValue stores a 1-based position into the rows this query
			/// returns.
			/// </summary>
			public static string GetLabelsSql = @"SELECT [value] as value FROM ABMultiValueLabel";
			public static string AddLabelSql = @"INSERT INTO  ABMultiValueLabel ([value]) VALUES (@value)";
			public static string DeleteLabelSql = @"DELETE  FROM ABMultiValueLabel WHERE [value]=@value";
			/// <summary>
			/// Entries of one parent, whatever their key; used by GetSubPropertys.
			/// </summary>
			public static string GetSubPropertySql = @"SELECT [PARENT_ID] as parentid,[KEY] as key,[VALUE] as value FROM ABMultiValueEntry WHERE [PARENT_ID]=@parentId";
			public static string GetSubPropertyWithKeySql = @"SELECT [PARENT_ID] as parentid,[KEY] as key,[VALUE] as value FROM ABMultiValueEntry WHERE [PARENT_ID]=@parentId AND [KEY]=@key";
			/// <summary>
			/// Creates an entry with parent and key only; EditSubPropertySql sets its VALUE later.
			/// </summary>
			public static string AddSubPropertySql = @"INSERT INTO ABMultiValueEntry ([parent_id],[key]) VALUES (@parentid,@key)";
			public static string EditSubPropertySql = @"UPDATE ABMultiValueEntry SET [VALUE]=@value WHERE [PARENT_ID]=@parentId AND [KEY]=@key";
			public static string DeleteSubPropertySql = @"DELETE FROM ABMultiValueEntry WHERE [PARENT_ID]=@parentId AND [KEY]=@key";
			/// <summary>
			/// The key column of ABMultiValueEntry is read as a 1-based position into the rows this
			/// query returns.
			/// </summary>
			public static string GetSubPropertyKeySql = @"SELECT [value] as value  FROM ABMultivalueEntryKey";
			public static string GetPropertyLabelListSql = @"SELECT [value] as value  FROM ABMultiValueLabel";
			/// <summary>
			/// Despite its name this returns the largest identifier for the contact and kind, or
			/// NULL when the contact has none of that kind; BeginAddProperty adds one to it.
			/// </summary>
			public static string GetSubPropertyValueTotalSql = @"SELECT MAX(identifier) FROM ABMultiValue WHERE [record_id]=@recordId AND [property]=@property";
			#endregion
		}

		/// <summary>
		/// Thin wrappers over IOSUtils conversions between DateTime and the whole seconds stored in
		/// the time columns; the int and long overloads let callers cast a stored double either
		/// way.
		/// </summary>
		class IFTime
		{
			public static DateTime getDateTimeFromInt64(int seconds)
			{
				return IOSUtils.DateTimeFrom2001(seconds);
			}

			public static DateTime getDateTimeFromInt64(long seconds)
			{
				return IOSUtils.DateTimeFrom2001(seconds);
			}

			/// <summary>
			/// EditContact binds this result to Birthday and CreationDate, and EditProperty writes
			/// its text form into a multi-value value column.
			/// </summary>
			public static long getInt64FromDateTime(DateTime time)
			{
				return IOSUtils.DateTimeTo2001(time);
			}
		}

		/// <summary>
		/// One queued edit awaiting the next database replace. Progress may be null, as DeleteGroup
		/// queues one without a progress, and PerformSync skips null entries.
		/// </summary>
		class OperationInfo
		{
			IProgress _progress;

			public OperationInfo(IProgress progress)
			{
				_progress = progress;
			}

			public IProgress Progress
			{
				get { return _progress; }
			}
		}
		#endregion

		/// <summary>
		/// Source of both database paths, through FileRelayService, and of ReplaceDatabase; every
		/// query here reaches its file through this device.
		/// </summary>
		private SmartDevice _device;
		/// <summary>
		/// Nesting depth of SuspendSync calls not yet matched by PerformSync; queued edits are
		/// handed to the device only when it falls back to 0.
		/// </summary>
		private int _suspendSync = 0;
		private string _remoteContactPath = string.Empty;
		private string _localContactPath = string.Empty;

		// for operation stack
		private List<OperationInfo> _operationStack = new List<OperationInfo>();

		public ContactDB(SmartDevice device)
		{
			this._device = device;
		}

		/// <summary>
		/// True while edits are queued in the current suspend cycle; PerformSync skips
		/// ReplaceDatabase when nothing was queued, as happens after AddPropertyLabel alone.
		/// </summary>
		public bool HasOperation
		{
			get { return _operationStack.Count>0; }
		}

		/// <summary>
		/// Public so a caller can wrap several edits in one outer pair: each edit's own pair then
		/// only moves the counter between 2 and 1. Example: SuspendSync (1), EditContact (2, then
		/// 1), DeleteContact (2, then 1), PerformSync (0) gives one ReplaceDatabase and two
		/// FireComplete calls.
		/// </summary>
		public void SuspendSync()
		{
			_suspendSync++;
		}

		/// <summary>
		/// A call with the counter already at 0 does nothing, so an unmatched PerformSync cannot
		/// drive it below zero. The database is replaced before any queued progress is told it is
		/// complete.
		/// </summary>
		public void PerformSync()
		{
			if (_suspendSync > 0)
			{
				_suspendSync--;
				if (_suspendSync == 0)
				{
					if (HasOperation)
					{
						// If ReplaceDatabase throws, the exception leaves before the try, so the
						// queue keeps its entries and they are completed at the next sync that
						// gets this far.
						PerformDatabaseSync();
						try
						{
							foreach (OperationInfo operation in _operationStack)
							{
								if (operation.Progress != null)
									operation.Progress.FireComplete();
							}
						}
						finally
						{
							// Cleared even when a FireComplete throws, in which case the
							// progresses after it in the queue are dropped without being
							// completed.
							_operationStack.Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// Delegates to SmartDevice.ReplaceDatabase; PerformSync is its only caller here.
		/// </summary>
		void PerformDatabaseSync()
		{
			this._device.ReplaceDatabase();
		}

	   	/// <summary>
	   	/// Same as Refresh with force set to false.
	   	/// </summary>
	   	public bool Refresh(IProgress progress)
		{
			return Refresh(false, progress);
		}
		/// <summary>
		/// Reads nothing from either database: it wraps the progress in a ProgressAdapter, attaches
		/// an empty Complete handler and fires completion at once, returning true; force is not
		/// consulted.
		/// </summary>
		public bool Refresh(bool force, IProgress progress)
		{
			ProgressAdapter progressAdapter = new ProgressAdapter(progress);

			progressAdapter.Complete += delegate { };

			progressAdapter.FireComplete();
			return true;
		}

		/// <summary>
		/// Returns true without touching either database or the progress.
		/// </summary>
		public bool Clear(IProgress progress)
		{
			return true;
		}

		/// <summary>
		/// Counts ABPerson rows. getRecordValueFromDB turns a NULL or missing result into null, and
		/// Convert.ToInt32(null) is 0, so count is 0 in that case too.
		/// </summary>
		public bool GetCount(out int count)
		{
			count = 0;
			#region query number of all accounts
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				object resObj = getRecordValueFromDB(sqlhelper, Constant.GetContactPropertyTotal, null);
				if (!(resObj is DBNull))
					count = Convert.ToInt32(resObj);
			}
			#endregion
			return true;
		}

		/// <summary>
		/// Reports a size of 0 and only fires completion on progress, which is dereferenced without
		/// a null check, so it must be non-null.
		/// </summary>
		public bool GetSize(out long size, IProgress progress)
		{
			size = 0;
			#region calulate total size of account
			progress.FireComplete();
			#endregion

			return true;
		}

		/// <summary>
		/// Reads every ABPerson row into a CContactInfo, in the order SQLite returns them. Birthday
		/// is truncated to a long number of seconds and CreationDate and ModificationDate to an int
		/// before IFTime converts them. A NULL or empty time column leaves the property at
		/// DateTime.MinValue, which EditContact later writes back as no birthday.
		/// </summary>
		public IContactInfo[] GetContacts()
		{
			List<IContactInfo> arrayInfo = new List<IContactInfo>();
			#region get all accounts
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetContactPropertySql))
			{
				while (dr.Read())
				{
					// Names such as StoreID, Birthday and Prefix used here match the query's
					// aliases storeId, birthday and prefix only without regard to case.
					IContactInfo info = new CContactInfo(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["StoreID"]));
					// Example: a stored Birthday of 12345.9 becomes 12345 seconds before
					// conversion. The string test also skips a column holding an empty string, not
					// only NULL.
					if (!dr["Birthday"].Equals(DBNull.Value) && dr["Birthday"].ToString() != String.Empty)
						info.Birthday = IFTime.getDateTimeFromInt64((long)Convert.ToDouble(dr["Birthday"]));
					info.Company = dr["company"] as string;
					if (!dr["createTime"].Equals(DBNull.Value) && dr["createTime"].ToString() != String.Empty)
						info.CreateTime = IFTime.getDateTimeFromInt64((int)Convert.ToDouble(dr["createTime"]));
					info.Department = dr["department"] as string;
					info.FamilyName = dr["familyName"] as string;
					info.FamilyPronunciation = dr["familyPronunciation"] as string;
					info.GivenName = dr["givenName"] as string;
					info.GivenPronunciation = dr["givenPronunciation"] as string;
					info.JobTitle = dr["jobTitle"] as string;
					info.MiddleName = dr["middleName"] as string;
					info.MiddlePronunciation = dr["middlePronunciation"] as string;
					if (!dr["modifyTime"].Equals(DBNull.Value) && dr["modifyTime"].ToString() != String.Empty)
						info.ModifyTime = IFTime.getDateTimeFromInt64((int)Convert.ToDouble(dr["modifyTime"]));
					info.Nickname = dr["nickname"] as string;
					info.Note = dr["notes"] as string;
					info.Prefix = dr["Prefix"] as string;
					info.Suffix = dr["Suffix"] as string;

					arrayInfo.Add(info);
				}
			}
			#endregion

			return arrayInfo.ToArray();
		}

		/// <summary>
		/// Same field mapping as GetContacts for a single ROWID; returns null when no row matches.
		/// Here the two time columns go through Convert.ToInt32, which rounds a fractional value,
		/// so 10.6 becomes 11.
		/// </summary>
		public IContactInfo GetContact(int id)
		{
			#region get a specified  contact
			#region query a specified account

			IContactInfo info = null;

			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] 
				{ 
					new SqliteParameter("@id",DbType.Int32) 
				};
				parameters[0].Value = id;
				using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetContactPropertySingleSql, parameters))
				{
					while (dr.Read())
					{
						info = new CContactInfo(Convert.ToInt32(dr["id"]), Convert.ToInt32(dr["StoreID"]));
						if (!dr["Birthday"].Equals(DBNull.Value) && dr["Birthday"].ToString() != String.Empty)
							info.Birthday = IFTime.getDateTimeFromInt64((long)Convert.ToDouble(dr["Birthday"]));
						info.Company = dr["company"] as string;
						if (!dr["createTime"].Equals(DBNull.Value) && dr["createTime"].ToString() != String.Empty)
							info.CreateTime = IFTime.getDateTimeFromInt64(Convert.ToInt32(dr["createTime"]));
						info.Department = dr["department"] as string;
						info.FamilyName = dr["familyName"] as string;
						info.FamilyPronunciation = dr["familyPronunciation"] as string;
						info.GivenName = dr["givenName"] as string;
						info.GivenPronunciation = dr["givenPronunciation"] as string;
						info.JobTitle = dr["jobTitle"] as string;
						info.MiddleName = dr["middleName"] as string;
						info.MiddlePronunciation = dr["middlePronunciation"] as string;
						if (!dr["modifyTime"].Equals(DBNull.Value) && dr["modifyTime"].ToString() != String.Empty)
							info.ModifyTime = IFTime.getDateTimeFromInt64(Convert.ToInt32(dr["modifyTime"]));
						info.Nickname = dr["nickname"] as string;
						info.Note = dr["notes"] as string;
						info.Prefix = dr["Prefix"] as string;
						info.Suffix = dr["Suffix"] as string;
					}
				}
			}
			return info;
			#endregion
			#endregion
		}

		/// <summary>
		/// Inserts an ABPerson row with only StoreID set and every other column NULL, and returns
		/// its ROWID through id. No operation is queued, so the row reaches the device only when a
		/// later queued edit completes a sync. Any exception gives false with id left at 0.
		/// </summary>
		public bool BeginAddContact(int storeId, out int id)
		{
			bool bflag = false;
			id = 0;
			try
			{
				#region operation first 
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] 
					{ 
						new SqliteParameter("@StoreID",DbType.Int32)
						,new SqliteParameter("@Birthday",DbType.Int32)
						,new SqliteParameter("@Company",DbType.String)
						,new SqliteParameter("@CreateTime",DbType.Int32)
						,new SqliteParameter("@Department",DbType.String)
						,new SqliteParameter("@FamilyName",DbType.String)
						,new SqliteParameter("@FamilyPronunciation",DbType.String)
						,new SqliteParameter("@GivenName",DbType.String)
						,new SqliteParameter("@GivenPronunciation",DbType.String)
						,new SqliteParameter("@JobTitle",DbType.String)
						,new SqliteParameter("@MiddleName",DbType.String)
						,new SqliteParameter("@NickName",DbType.String)
						,new SqliteParameter("@Notes",DbType.String)
						,new SqliteParameter("@Prefix",DbType.String)
						,new SqliteParameter("@Suffix",DbType.String)
					};
					parameters[0].Value = storeId;
					// Indexes 1 to 14 are every parameter after @StoreID.
					for (int i = 1; i < 15; i++)
					{
						parameters[i].Value = DBNull.Value;
					}
					object obj = sqlhelper.ExecuteScalar(Constant.CreateNewContactSql, parameters);
					// The id is the value of the SELECT MAX(ROWID) that ends the batch, taken as
					// the new row's id.
					id = Convert.ToInt32(obj);

					bflag = true;
				}
				#endregion
			}
			catch (Exception)
			{
				bflag = false;
			}
			return bflag;
		}

		public bool EditContact(IContactInfo contact, IProgress progress)
		{
			// Every queued edit follows this shape: the operation is queued before the SQL runs,
			// so if the SQL throws, the finally block still runs PerformSync, replacing the
			// database and completing this progress before the exception reaches the caller.
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));

				bool bflag = false;
				#region processing editing
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] 
					{ 
						new SqliteParameter("@StoreID",DbType.Int32)
						,new SqliteParameter("@Birthday",DbType.Int64)
						,new SqliteParameter("@Company",DbType.String)
						,new SqliteParameter("@CreateTime",DbType.Int32)
						,new SqliteParameter("@Department",DbType.String)
						,new SqliteParameter("@FamilyName",DbType.String)
						,new SqliteParameter("@FamilyPronunciation",DbType.String)
						,new SqliteParameter("@GivenName",DbType.String)
						,new SqliteParameter("@GivenPronunciation",DbType.String)
						,new SqliteParameter("@JobTitle",DbType.String)
						,new SqliteParameter("@MiddleName",DbType.String)
						,new SqliteParameter("@NickName",DbType.String)
						,new SqliteParameter("@Notes",DbType.String)
						,new SqliteParameter("@Prefix",DbType.String)
						,new SqliteParameter("@Suffix",DbType.String)
						,new SqliteParameter("@contactId",DbType.Int32)
					};
					parameters[0].Value = contact.StoreId;
					// DateTime.MinValue, the default left by a contact read without a birthday,
					// stands for no birthday and is bound as a null parameter value.
					if (contact.Birthday != DateTime.MinValue)
						parameters[1].Value = IFTime.getInt64FromDateTime(contact.Birthday);
					else
						parameters[1].Value = null;
					parameters[2].Value = contact.Company;
					// CreationDate is set to the current time on every edit; contact.CreateTime is
					// not written.
					parameters[3].Value = IFTime.getInt64FromDateTime(DateTime.Now);
					parameters[4].Value = contact.Department;
					parameters[5].Value = contact.FamilyName;
					parameters[6].Value = contact.FamilyPronunciation;
					parameters[7].Value = contact.GivenName;
					parameters[8].Value = contact.GivenPronunciation;
					parameters[9].Value = contact.JobTitle;
					parameters[10].Value = contact.MiddleName;
					parameters[11].Value = contact.Nickname;
					parameters[12].Value = contact.Note;
					parameters[13].Value = contact.Prefix;
					parameters[14].Value = contact.Suffix;
					parameters[15].Value = contact.Id;
					int count = sqlhelper.ExecuteNonQuery(Constant.EditContactSql, parameters);
					bflag = count > 0;
				}
				return true;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Returns the id from BeginAddContact unchanged; no SQL runs.
		/// </summary>
		public bool EndAddContact(int id, out int fixedId)
		{
			fixedId = id;
			return true;
		}

		/// <summary>
		/// Runs the four-statement DeleteContactSql batch on the contact database only. Picture
		/// rows live in the image database and are removed by DeletePicture, not here.
		/// </summary>
		public bool DeleteContact(int contactId, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));
				bool bflag = false;
				#region processing deleteing
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@contactId", DbType.Int32) };
					parameters[0].Value = contactId;
					int count = sqlhelper.ExecuteNonQuery(Constant.DeleteContactSql, parameters);
					bflag = count > 0;
				}
				return true;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// ABGroup has no note column, so every group gets an empty note; a NULL StoreID becomes 0.
		/// </summary>
		public IContactGroupInfo[] GetGroups()
		{
			List<IContactGroupInfo> arrayInfo = new List<IContactGroupInfo>();
			#region get all Groups
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetGroupsSql))
			{
				while (dr.Read())
				{
					int id = Convert.ToInt32(dr["id"]);
					string name = dr["name"] as string;
					string note = string.Empty;
					int storeId = dr["storeId"]==DBNull.Value?0:Convert.ToInt32(dr["storeId"]);
					IContactGroupInfo info = new CContactGroupInfo(id, name, note, storeId);

					arrayInfo.Add(info);
				}
			}
			#endregion
			return arrayInfo.ToArray();
		}

		/// <summary>
		/// Same mapping as GetGroups for one ROWID; null when no group has that id.
		/// </summary>
		public IContactGroupInfo GetGroup(int id)
		{
			#region get a specified  group
			#region query a specified group

			IContactGroupInfo info = null;

			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@id", DbType.Int32) };
				parameters[0].Value = id;
				using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetGroupsPropertySql, parameters))
				{
					while (dr.Read())
					{
						int nid = Convert.ToInt32(dr["id"]);
						string name = dr["name"] as string;
						string note = string.Empty;
						int storeId = dr["storeId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["storeId"]);
						info = new CContactGroupInfo(nid, name, note, storeId);
					}
				}
			}
			return info;
			#endregion
			#endregion
		}

		/// <summary>
		/// Overwrites Name and StoreID of the group whose ROWID is group.Id; Note is not written.
		/// </summary>
		public bool EditGroup(IContactGroupInfo group, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));


				bool bflag = false;
				#region processing editing
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@StoreID",DbType.Int32),
						new SqliteParameter("@name",DbType.String),
						new SqliteParameter("@id",DbType.Int32)};
					parameters[0].Value = group.StoreId;
					parameters[1].Value = group.Name;
					parameters[2].Value = group.Id;
					int count = sqlhelper.ExecuteNonQuery(Constant.EditGroupPropertySql, parameters);
					bflag = count > 0;
				}
				return true;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// This edit has no progress, so it queues an operation without one. The phone database
		/// is then replaced even when it is the only edit in a batch.
		/// </summary>
		public bool DeleteGroup(int groupId)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(null));
				bool bflag = false;
				#region processing editing
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@id",DbType.Int32)};
					parameters[0].Value = groupId;
					int count = sqlhelper.ExecuteNonQuery(Constant.DeleteGroupSql, parameters);
					bflag = count > 0;
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Inserts a group with an empty name and returns the id from the trailing SELECT. storeId
		/// is not written by this insert; EditGroup is the method here that sets StoreID. Nothing
		/// is queued, and no exception is caught.
		/// </summary>
		public bool BeginAddGroup(int storeId, out int id)
		{
			id = 0;
			bool bflag = false;

			#region operation first
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				object obj = sqlhelper.ExecuteScalar(Constant.CreateGroupSql);
				// A null scalar leaves id at 0 and returns false.
				if (obj != null)
				{
					id = Convert.ToInt32(obj);
					bflag = true;
				}
			}
			#endregion

			return bflag;
		}

		public bool EndAddGroup(int id, out int fixedId)
		{
			fixedId = id;
			return true;
		}

		/// <summary>
		/// Returns member contact ids in the order SQLite yields them; a group with no members, or
		/// no such group, gives an empty array.
		/// </summary>
		public int[] GetGroupMembers(int id)
		{
			List<int> arrayInfo = new List<int>();
			#region get all members
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(String.Format(Constant.GetGroupMembersSql, id.ToString())))
			{
				while (dr.Read())
				{
					arrayInfo.Add(Convert.ToInt32(dr["id"]));
				}
			}
			#endregion
			return arrayInfo.ToArray();
		}

		/// <summary>
		/// Adds one membership row; nothing here checks for an existing pair before the insert.
		/// </summary>
		public bool AddGroupMember(int groupId, int memberId, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));

				bool bflag = false;
				#region add group members
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@groupId", DbType.Int32),
						new SqliteParameter("@memberId", DbType.Int32)};
					parameters[0].Value = groupId;
					parameters[1].Value = memberId;
					int count = sqlhelper.ExecuteNonQuery(Constant.AddGroupMemberSql, parameters);
					bflag = count > 0;
				}
				return true;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Deletes every row matching both ids; when none match the table is left unchanged.
		/// </summary>
		public bool RemoveGroupMember(int groupId, int memberId, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));

				bool bflag = false;
				#region remove a group members
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@groupId", DbType.Int32),
						new SqliteParameter("@memberId", DbType.Int32)};
					parameters[0].Value = groupId;
					parameters[1].Value = memberId;
					int count = sqlhelper.ExecuteNonQuery(Constant.DeleteGroupMemberSql, parameters);
					bflag = count > 0;
				}
				return true;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Reads from the image database, not the contact one. Returns null when the contact has no
		/// thumbnail or no full-size row; when the join yields several rows, the last one read
		/// wins.
		/// </summary>
		public IPictureInfo GetPicture(int conatctId)
		{
			#region get account's picture
			IPictureInfo pPicture = null;
			#region get a small picture
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactImagePath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(String.Format(Constant.GetPicturePropertyComplxSql, Convert.ToString(conatctId))))
			{
				while (dr.Read())
				{
					// cropX, cropY and cropWidth must be non-NULL, since Convert.ToInt32 throws on
					// DBNull; rows made by BeginAddPicture store 0 for all three.
					pPicture = new CPictureInfo(conatctId, dr["fullImage"] as byte[], Convert.ToInt32(dr["cropX"]), Convert.ToInt32(dr["cropY"]), Convert.ToInt32(dr["cropWidth"]),dr["ThumbnailImage"] as byte[]);
				}
			}
			#endregion
			#endregion
			return pPicture;
		}

		/// <summary>
		/// Creates the two image rows that EditPicture later updates: a full-size row with zero
		/// crop values and NULL data, then, only if that insert added a row, a thumbnail row with
		/// format and derived format 0 and NULL data. Returns true only when both inserts added a
		/// row. Nothing is queued.
		/// </summary>
		public bool BeginAddPicture(int contactId)
		{
			bool bflag = false;
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactImagePath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] {
					new SqliteParameter("@record_id", DbType.Int32),
					new SqliteParameter("@crop_x", DbType.Int32),
					new SqliteParameter("@crop_y", DbType.Int32),
					new SqliteParameter("@crop_width", DbType.Int32),
					new SqliteParameter("@data", DbType.Binary)};
				parameters[0].Value = contactId;
				parameters[1].Value = 0;
				parameters[2].Value = 0;
				parameters[3].Value = 0;
				parameters[4].Value = DBNull.Value;

				int count = sqlhelper.ExecuteNonQuery(Constant.AddPictureFullImageSql, parameters);
				bflag = count > 0;
				if (bflag)
				{
					parameters = new SqliteParameter[] {
					new SqliteParameter("@record_id", DbType.Int32),
					new SqliteParameter("@format", DbType.Int32),
					new SqliteParameter("@derived_from_format", DbType.Int32),
					new SqliteParameter("@data", DbType.Binary)};
					parameters[0].Value = contactId;
					parameters[1].Value = 0;
					parameters[2].Value = 0;
					parameters[3].Value = DBNull.Value;
					count = sqlhelper.ExecuteNonQuery(Constant.AddPictureThumbnailImageSql, parameters);
					bflag = count > 0;
				}
			}

			return bflag;
		}

		/// <summary>
		/// Only updates existing rows, so the contact needs rows from BeginAddPicture first. With
		/// no full-size row the first UPDATE counts 0, the thumbnail is not touched and false is
		/// returned.
		/// </summary>
		public bool EditPicture(IPictureInfo pictureInfo, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));


				bool bflag = false;
				#region add picture
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactImagePath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] {
					new SqliteParameter("@record_id", DbType.Int32),
					new SqliteParameter("@crop_x", DbType.Int32),
					new SqliteParameter("@crop_y", DbType.Int32),
					new SqliteParameter("@crop_width", DbType.Int32),
					new SqliteParameter("@data", DbType.Binary)};
					parameters[0].Value = pictureInfo.ConatctId;
					parameters[1].Value = pictureInfo.CropX;
					parameters[2].Value = pictureInfo.CropY;
					parameters[3].Value = pictureInfo.CropWidth;
					parameters[4].Value = pictureInfo.FullSizePictureData;
					int count = sqlhelper.ExecuteNonQuery(Constant.EditPictureFullImageSql, parameters);
					bflag = count > 0;
					if (bflag)
					{
						parameters = new SqliteParameter[] {
					new SqliteParameter("@record_id", DbType.Int32),
					new SqliteParameter("@format", DbType.Int32),
					new SqliteParameter("@derived_from_format", DbType.Int32),
					new SqliteParameter("@data", DbType.Binary)};
						parameters[0].Value = pictureInfo.ConatctId;
						// Format and derived format are written as 2 on every edit, replacing the
						// 0 set by BeginAddPicture.
						parameters[1].Value = 2;
						parameters[2].Value = 2;
						parameters[3].Value = pictureInfo.ThumbnailImageData;
						count = sqlhelper.ExecuteNonQuery(Constant.EditPictureThumbnailImageSql, parameters);
						bflag = count > 0;
					}
				}

			return bflag;
			#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// pictureId is used as the record_id, the same contact id that GetPicture and EditPicture
		/// key on; both full-size and thumbnail rows for it are deleted from the image database.
		/// </summary>
		public bool DeletePicture(int pictureId, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));

				bool bflag = false;
				#region cleare picture
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactImagePath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] {
					new SqliteParameter("@record_id", DbType.Int32)};
					parameters[0].Value = pictureId;
					int count = sqlhelper.ExecuteNonQuery(Constant.DeletePictureFullImageSql, parameters);
					count = sqlhelper.ExecuteNonQuery(Constant.DeletePictureThumbnailImageSql, parameters);
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Returns the first ABStore row for id, or null when none exists. A non-NULL SyncData that
		/// converts to true makes a Sync store, anything else a Device store.
		/// </summary>
		public IStoreInfo GetStore(int id)
		{
			#region get a specified  group
			#region query a specified group

			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				using (SqliteDataReader dr = sqlhelper.ExecuteReader(string.Format(Constant.GetStoreWithIdSql, id.ToString())))
				{
					while (dr.Read())
					{
						// The query aliases this column syncData; the lookup here spells it
						// SyncData, which matches only without regard to case.
						if (dr["SyncData"] != System.DBNull.Value && Convert.ToBoolean(dr["SyncData"]))
							return new CStoreInfo(Convert.ToInt32(dr["id"]),
								dr["name"] as string, dr["service"] as string, StoreType.Sync);
						else
							return new CStoreInfo(Convert.ToInt32(dr["id"]),
								dr["name"] as string, dr["service"] as string, StoreType.Device);
					}
				}
			}
			return null;
			#endregion
			#endregion
		}

		/// <summary>
		/// Explicit IContactDB implementation, reachable only through an IContactDB reference. Uses
		/// the same Sync or Device rule as GetStore, read through the sync alias.
		/// </summary>
		IStoreInfo[] IContactDB.GetStores()
		{
			List<IStoreInfo> storeInfo = new List<IStoreInfo>();
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetStoreSql, null))
			{
				while (dr.Read())
				{
					IStoreInfo info = null;
					if (dr["sync"] != System.DBNull.Value && Convert.ToBoolean(dr["sync"]))
					{
						info = new CStoreInfo(Convert.ToInt32(dr["id"]),
							dr["name"] as string, dr["service"] as string, StoreType.Sync);
					}
					else
					{
						info = new CStoreInfo(Convert.ToInt32(dr["id"]),
							dr["name"] as string, dr["service"] as string, StoreType.Device);
					}
					storeInfo.Add(info);
				}
			}
			return storeInfo.ToArray();
		}

		/// <summary>
		/// Runs one property query per PropertyKind value on a shared helper and concatenates the
		/// results in enum order. Each getPropertyFromDB call also reads the label table again
		/// through its own connection.
		/// </summary>
		public IProperty[] GetPropertys(int contactId)
		{
			List<IProperty> arrayInfo = new List<IProperty>();
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				foreach (PropertyKind e in Enum.GetValues(typeof(PropertyKind)))
				{
					arrayInfo.AddRange(this.getPropertyFromDB(sqlhelper,contactId,e));
				}
			}
			return arrayInfo.ToArray();
		}


		#region private method

		/// <summary>
		/// Inverse of getDBPropertyKindFromPropertyKind for the nine listed codes; any other code
		/// falls back to Date. Example: code 4 gives EmailAddress, while an unlisted code such as 7
		/// gives Date.
		/// </summary>
		PropertyKind getPropertyKindFromDB(int propertyCode)
		{
			PropertyKind kind = PropertyKind.Date;
			switch (propertyCode)
			{
				case 12:
					kind = PropertyKind.Date;
					break;
				case 4:
					kind = PropertyKind.EmailAddress;
					break;
				case 13:
					kind = PropertyKind.IM;
					break;
				case 3:
					kind = PropertyKind.PhoneNumber;
					break;
				case 23:
					kind = PropertyKind.RelatedName;
					break;
				case 16:
					kind = PropertyKind.RingTone;
					break;
				case 46:
					kind = PropertyKind.Social;
					break;
				case 5:
					kind = PropertyKind.StreetAddress;
					break;
				case 22:
					kind = PropertyKind.Url;
					break;
			}

			return kind;
		}

		/// <summary>
		/// A kind not listed maps to 0, which then matches only rows whose property column is 0.
		/// </summary>
		int getDBPropertyKindFromPropertyKind(PropertyKind kind)
		{
			int propertyCode=0;
			switch (kind)
			{
				case PropertyKind.Date:
					propertyCode = 12;
					break;
				case PropertyKind.EmailAddress:
					propertyCode = 4;
					break;
				case PropertyKind.IM:
					propertyCode = 13;
					break;
				case PropertyKind.PhoneNumber:
					propertyCode = 3;
					break;
				case PropertyKind.RelatedName:
					propertyCode = 23;
					break;
				case PropertyKind.RingTone:
					propertyCode = 16;
					break;
				case PropertyKind.Social:
					propertyCode = 46;
					break;
				case PropertyKind.StreetAddress:
					propertyCode = 5;
					break;
				case PropertyKind.Url:
					propertyCode = 22;
					break;
			}
			return propertyCode;
		}

		/// <summary>
		/// Runs a scalar query and folds both null and DBNull into null, so callers see null for no
		/// row and for a NULL result alike. When sqlhelper is null, a helper on the contact
		/// database is opened instead.
		/// </summary>
		object getRecordValueFromDB(SqliteHelper sqlhelper, string sql, SqliteParameter[] parames)
		{
			object resObj;
			SqliteHelper localHelper = sqlhelper;
			if (localHelper == null)
				localHelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath);
			resObj = localHelper.ExecuteScalar(sql, parames);

			if (Object.Equals(resObj, null) || Object.Equals(resObj, DBNull.Value))
				resObj = null;
			return resObj;
		}

		#endregion

		#region IProperty Implents
		public IProperty[] GetPropertys(int contactId, PropertyKind kind)
		{
			IProperty[] pInfo;
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				pInfo = this.getPropertyFromDB(sqlhelper, contactId, kind);
			}
			return pInfo;
		}

		/// <summary>
		/// Builds one property object per ABMultiValue row of the contact and kind. A label of 0 or
		/// NULL means no label; otherwise it is a 1-based position, so label 3 gives the third row
		/// of ABMultiValueLabel, lowercased. Date kinds parse the text value as seconds, truncated
		/// to int; others keep the text. Primary is always int.MinValue, as it is not stored.
		/// </summary>
		IProperty[] getPropertyFromDB(SqliteHelper sqlhelper, int contactId, PropertyKind kind)
		{
			List<IProperty> infoList = new List<IProperty>();
			SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32) };
			parameters[0].Value = contactId;
			parameters[1].Value = getDBPropertyKindFromPropertyKind(kind);
			IList labelslist = getDBPropertyLabelList();
			using (SqliteDataReader dr = sqlhelper.ExecuteReader( Constant.GetPropertySql, parameters))
			{
				while (dr.Read())
				{
					// For the nine mapped codes this gives back the requested kind, since the
					// query filtered on its code.
					IPropertyId pPropertyId = new CPropertyId(contactId, getPropertyKindFromDB(Convert.ToInt32(dr["property"])), Convert.ToInt32(dr["identifier"]));
					IProperty propertyInfo = null;
					if (pPropertyId.Kind == PropertyKind.Date)
					{
						propertyInfo = new CDatePropertyInfo(pPropertyId, dr["label"]==DBNull.Value || Convert.ToInt32(dr["label"]) == 0 ? string.Empty : labelslist[Convert.ToInt32(dr["label"]) - 1] as string, int.MinValue, IFTime.getDateTimeFromInt64((int)Convert.ToDouble(dr["value"] as string)));
					}
					else
					{
						propertyInfo = new CStringPropertyInfo(pPropertyId, dr["label"] == DBNull.Value || Convert.ToInt32(dr["label"]) == 0 ? string.Empty : labelslist[Convert.ToInt32(dr["label"]) - 1] as string, int.MinValue, dr["value"] as string);
					}
					infoList.Add(propertyInfo);
				}
			}
			return infoList.ToArray();
		}

		/// <summary>
		/// Scans all rows of the id's contact and kind and keeps the one whose identifier matches;
		/// the last match wins, and null means none. Label and value are decoded as in
		/// getPropertyFromDB.
		/// </summary>
		public IProperty GetProperty(IPropertyId id)
		{
			IProperty propertyInfo = null;
			// The label list is read before this method's helper opens, through a connection of
			// its own.
			IList labelslist = getDBPropertyLabelList();
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32) };
				parameters[0].Value = id.ContactId;
				parameters[1].Value = getDBPropertyKindFromPropertyKind(id.Kind);
				using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetPropertySql, parameters))
				{
					while (dr.Read())
					{
						// Rows whose identifier differs from the requested one are skipped.
						if (Convert.ToInt32(dr["identifier"]) != id.Identifier)
							continue;
						if (id.Kind == PropertyKind.Date)
						{
							propertyInfo = new CDatePropertyInfo(id, dr["label"] == DBNull.Value || Convert.ToInt32(dr["label"]) == 0 ? string.Empty : labelslist[Convert.ToInt32(dr["label"]) - 1] as string, int.MinValue, IFTime.getDateTimeFromInt64((int)Convert.ToDouble(dr["value"] as string)));
						}
						else
						{
							propertyInfo = new CStringPropertyInfo(id, dr["label"] == DBNull.Value || Convert.ToInt32(dr["label"]) == 0 ? string.Empty : labelslist[Convert.ToInt32(dr["label"]) - 1] as string, int.MinValue,  dr["value"] as string);
						}
					}
				}
			}
			return propertyInfo;
		}

		/// <summary>
		/// Removes the ABMultiValue row only. ABMultiValueEntry rows pointing at its UID are not
		/// deleted, since this delete matches on record, property and identifier alone.
		/// </summary>
		public bool DeleteProperty(IPropertyId id, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));


				bool bflag = false;
				#region 删除property
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32)};
					parameters[0].Value = id.ContactId;
					parameters[1].Value = getDBPropertyKindFromPropertyKind(id.Kind);
					parameters[2].Value = id.Identifier;
					int count = sqlhelper.ExecuteNonQuery(Constant.DeletePropertySql, parameters);
					bflag = count > 0;
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Writes label and value to an existing row found by contact, kind and identifier; no row
		/// is inserted, so one must already exist, as BeginAddProperty makes. A Date kind needs an
		/// IDateProperty and any other kind an IStringProperty, since the cast result is
		/// dereferenced directly.
		/// </summary>
		public bool EditProperty(IProperty property, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));

				bool bflag = false;
				#region 编辑property
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32),
						new SqliteParameter("@label",DbType.Int32),
						new SqliteParameter("@value",DbType.String)
					};
					parameters[0].Value = property.Id.ContactId;
					parameters[1].Value = getDBPropertyKindFromPropertyKind(property.Id.Kind);
					parameters[2].Value = property.Id.Identifier;
					// The label is written as its 1-based index into the label table, which is
					// how the reader treats this column. 0 means no label.
					parameters[3].Value = getDBLabelIndex(property.Label);
					if (property.Id.Kind == PropertyKind.Date)
						parameters[4].Value = IFTime.getInt64FromDateTime((property as IDateProperty).Value).ToString();
					else
						parameters[4].Value = (property as IStringProperty).Value;
					int count = sqlhelper.ExecuteNonQuery(Constant.EditPropertySql, parameters);
					bflag = count > 0;
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Picks the next identifier as one more than the largest used for this contact and kind,
		/// then inserts a row with no label or value. Example: identifiers 0, 1 and 3 give 4; no
		/// rows give 0. The new id is returned whether or not the insert added a row, and nothing
		/// is queued.
		/// </summary>
		public bool BeginAddProperty(int contactId, PropertyKind propertyKind, out IPropertyId id)
		{
			bool bflag = false;
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32) };
				parameters[0].Value = contactId;
				parameters[1].Value = getDBPropertyKindFromPropertyKind(propertyKind);
				object count1 = sqlhelper.ExecuteScalar(Constant.GetSubPropertyValueTotalSql, parameters);
				int count = 0;
				if (count1 != null)
				{
					// MAX over no rows is NULL, and DBNull.Value.ToString() is empty, which is how
					// that case is recognised.
					if (count1.ToString() != string.Empty)
						count = Convert.ToInt32(count1)+1;
					else
						count = 0;
				}
				else
					count = 0;

				id = new CPropertyId(contactId, propertyKind, count);
				 parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32)};
				parameters[0].Value = contactId;
				parameters[1].Value = getDBPropertyKindFromPropertyKind(propertyKind);
				parameters[2].Value = count;
				int c = sqlhelper.ExecuteNonQuery(Constant.AddPropertySql, parameters);
				bflag = c > 0;
			}

			return bflag;
		}

		/// <summary>
		/// Returns the id from BeginAddProperty unchanged; no SQL runs.
		/// </summary>
		public bool EndAddProperty(IPropertyId id, out IPropertyId fixedId)
		{
			fixedId = id;
			return true;
		}

		#endregion

		#region ISubProperty Implents
		/// <summary>
		/// One ABMultiValueEntry value tied to its parent property id and key kind. Only Value can
		/// change after construction, and EditSubProperty writes it back.
		/// </summary>
		class CSubPropertyInfo : ISubProperty
		{
			IPropertyId _propertyId;
			SubPropertyKind _kind;
			string _value;

			public CSubPropertyInfo(IPropertyId cpropertyId, SubPropertyKind cssubPropertyKind, string cvalue)
			{
				_propertyId = cpropertyId;
				_kind = cssubPropertyKind;
				_value = cvalue;
			}

			#region ISubProperty Members

			public IPropertyId PropertyId
			{
				get { return _propertyId; }
			}

			public SubPropertyKind Kind
			{
				get { return _kind; }
			}

			public string Value
			{
				get
				{
					return _value;
				}
				set
				{
					_value = value;
				}
			
			}

			#endregion
		}

		/// <summary>
		/// Matches key names exactly and case-sensitively; null or unknown names give City.
		/// </summary>
		SubPropertyKind getSubPropertyKindFromDB(string keyString)
		{
			if (keyString != null)
			{
				switch (keyString)
				{
					case "Country":
						return SubPropertyKind.Country;
					case "City":
						return SubPropertyKind.City;
					case "CountryCode":
						return SubPropertyKind.CountryCode;
					case "Service":
						return SubPropertyKind.Service;
					case "State":
						return SubPropertyKind.State;
					case "Street":
						return SubPropertyKind.Street;
					case "Url":
						return SubPropertyKind.Url;
					case "UserName":
						return SubPropertyKind.UserName;
					case "ZIP":
						return SubPropertyKind.ZIP;
				}
			}
			return SubPropertyKind.City;
		}

		/// <summary>
		/// An unlisted kind gives an empty string, which the key lookups find in the key list only
		/// if it holds an empty entry; otherwise the key becomes 0.
		/// </summary>
		string getDBSubPropertyKindFromSubPropertyKind(SubPropertyKind kind)
		{
			string keyString=string.Empty;
			switch (kind)
			{
				case SubPropertyKind.Country:
					keyString = "Country";
					break;
				case SubPropertyKind.City:
					keyString = "City";
					break;
				case SubPropertyKind.CountryCode:
					keyString = "CountryCode";
					break;
				case SubPropertyKind.Service:
					keyString = "Service";
					break;
				case SubPropertyKind.State:
					keyString = "State";
					break;
				case SubPropertyKind.Street:
					keyString = "Street";
					break;
				case SubPropertyKind.Url:
					keyString = "Url";
					break;
				case SubPropertyKind.UserName:
					keyString = "UserName";
					break;
				case SubPropertyKind.ZIP:
					keyString = "ZIP";
					break;
			}
			return keyString;
		}

		/// <summary>
		/// Accepts both key forms: a string key is parsed by name, and a numeric key is a 1-based
		/// position into the lowercased ABMultivalueEntryKey list, matched against the lowercased
		/// kind names. Example: list [street, city, zip] with key 2 gives City. Key 0, NULL or out
		/// of range also give City. The key table is read again on each call.
		/// </summary>
		SubPropertyKind getSubPropertyKindFromKey(object key)
		{
			if (key is string)
				return getSubPropertyKindFromDB(key as string);
			IList keys = getDBsubPropertyList();
			int index = key == DBNull.Value ? 0 : Convert.ToInt32(key);
			if (index > 0 && index <= keys.Count)
				foreach (SubPropertyKind kind in Enum.GetValues(typeof(SubPropertyKind)))
					if (getDBSubPropertyKindFromSubPropertyKind(kind).ToLower() == keys[index - 1] as string)
						return kind;
			return SubPropertyKind.City;
		}

		/// <summary>
		/// Lowercases each key name, so matching against kind names ignores the stored case. The
		/// position of a name in this list, plus one, is what the entry key column holds.
		/// </summary>
		IList getDBsubPropertyList()
		{
			List<string> sl = new List<string>();
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetSubPropertyKeySql))
			{
				while (dr.Read())
				{
					sl.Add((dr["value"] as string).ToLower());
				}
			}
			return sl;
		}

		#endregion

		#region IPropertyLabel Implements
		/// <summary>
		/// LabelName returns the stored value and Name the display name; for labels read from the
		/// database both carry the same text.
		/// </summary>
		class CPropertyLabelInfo : IPropertyLabel
		{
			string _value = string.Empty;
			string _name = string.Empty;
			PropertyLabelType _type;
			PropertyLabelKind _kind;

			public CPropertyLabelInfo(string cvalue, string name, PropertyLabelType ctype, PropertyLabelKind ckind)
			{
				_value = cvalue;
				_name = name;
				_type = ctype;
				_kind = ckind;
			}

			#region IPropertyLabel Members

			public string LabelName
			{
				get { return this._value; }
			}

			public string Name
			{
				get { return _name; }
			}

			public PropertyLabelType LabelType
			{
				get { return _type; }
			}

			public PropertyLabelKind Kind
			{
				get { return _kind; }
			}

			#endregion
		}


		/// <summary>
		/// Built-in labels that GetPropertyLabels appends after the database's custom labels. The
		/// same value, such as Home, appears once per label type. The first argument is what
		/// LabelName returns and name lookups compare; the second is what Name returns. The list is
		/// built for each ContactDB instance.
		/// </summary>
		List<IPropertyLabel> _systemLabels = new List<IPropertyLabel>
		{
				new CPropertyLabelInfo("Home", DORLAVIO.Localization.ML.GetText("INF_Home", "Home"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("Work", DORLAVIO.Localization.ML.GetText("INF_Work", "Work"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("Mobile", DORLAVIO.Localization.ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("WorkFAX", DORLAVIO.Localization.ML.GetText("INF_WorkFax", "Work Fax"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("HomeFAX", DORLAVIO.Localization.ML.GetText("INF_HomeFax", "Home Fax"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("Other Fax", DORLAVIO.Localization.ML.GetText("INF_OtherFax", "Other Fax"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("Pager", DORLAVIO.Localization.ML.GetText("INF_Pager", "Pager"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("Other", DORLAVIO.Localization.ML.GetText("INF_Other", "Other"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("Main", DORLAVIO.Localization.ML.GetText("INF_Main", "Main"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("iPhone", DORLAVIO.Localization.ML.GetText("INF_iPhone", "iPhone"), PropertyLabelType.Phone, PropertyLabelKind.System),
			new CPropertyLabelInfo("Home",DORLAVIO.Localization.ML.GetText("INF_Home","Home"),PropertyLabelType.Email,PropertyLabelKind.System),
			new CPropertyLabelInfo("Work",DORLAVIO.Localization.ML.GetText("INF_Work","Work"),PropertyLabelType.Email,PropertyLabelKind.System),
			new CPropertyLabelInfo("Other",DORLAVIO.Localization.ML.GetText("INF_Other","Other"),PropertyLabelType.Email,PropertyLabelKind.System),

			new CPropertyLabelInfo("Home",DORLAVIO.Localization.ML.GetText("INF_Home","Home"),PropertyLabelType.Url,PropertyLabelKind.System),
            new CPropertyLabelInfo("Work",DORLAVIO.Localization.ML.GetText("INF_Work","Work"),PropertyLabelType.Url,PropertyLabelKind.System),
            new CPropertyLabelInfo("Home Page",DORLAVIO.Localization.ML.GetText("INF_HomePage","Home Page"),PropertyLabelType.Url,PropertyLabelKind.System),
            new CPropertyLabelInfo("Other",DORLAVIO.Localization.ML.GetText("INF_Other","Other"),PropertyLabelType.Url,PropertyLabelKind.System),
            
            new CPropertyLabelInfo("Anniversary",DORLAVIO.Localization.ML.GetText("INF_Anniversary","Anniversary"),PropertyLabelType.Date,PropertyLabelKind.System),
			new CPropertyLabelInfo("Birthday",DORLAVIO.Localization.ML.GetText("INF_Birthday","Birthday"),PropertyLabelType.Date,PropertyLabelKind.System),
			new CPropertyLabelInfo("Other",DORLAVIO.Localization.ML.GetText("INF_Other","Other"),PropertyLabelType.Date,PropertyLabelKind.System),

			new CPropertyLabelInfo("Home",DORLAVIO.Localization.ML.GetText("INF_Home","Home"),PropertyLabelType.Address,PropertyLabelKind.System),
            new CPropertyLabelInfo("Work",DORLAVIO.Localization.ML.GetText("INF_Work","Work"),PropertyLabelType.Address,PropertyLabelKind.System),
            new CPropertyLabelInfo("Other",DORLAVIO.Localization.ML.GetText("INF_Other","Other"),PropertyLabelType.Address,PropertyLabelKind.System),
            
            new CPropertyLabelInfo("Home",DORLAVIO.Localization.ML.GetText("INF_Home","Home"),PropertyLabelType.RelatedName,PropertyLabelKind.System),
            new CPropertyLabelInfo("Work",DORLAVIO.Localization.ML.GetText("INF_Work","Work"),PropertyLabelType.RelatedName,PropertyLabelKind.System),
            new CPropertyLabelInfo("Other",DORLAVIO.Localization.ML.GetText("INF_Other","Other"),PropertyLabelType.RelatedName,PropertyLabelKind.System),
            
            new CPropertyLabelInfo("AIM",DORLAVIO.Localization.ML.GetText("INF_AIM","AIM"),PropertyLabelType.IM,PropertyLabelKind.System),
            new CPropertyLabelInfo("MSN",DORLAVIO.Localization.ML.GetText("INF_MSN","MSN"),PropertyLabelType.IM,PropertyLabelKind.System),
            new CPropertyLabelInfo("Yahoo",DORLAVIO.Localization.ML.GetText("INF_Yahoo","Yahoo"),PropertyLabelType.IM,PropertyLabelKind.System),
            new CPropertyLabelInfo("ICQ",DORLAVIO.Localization.ML.GetText("INF_ICQ","ICQ"),PropertyLabelType.IM,PropertyLabelKind.System),
            new CPropertyLabelInfo("Jabber",DORLAVIO.Localization.ML.GetText("INF_Jabber","Jabber"),PropertyLabelType.IM,PropertyLabelKind.System),

			
			new CPropertyLabelInfo("Work",DORLAVIO.Localization.ML.GetText("INF_Work","Work"),PropertyLabelType.Social,PropertyLabelKind.System),
		};


		/// <summary>
		/// Opens its own connection on every call. An entry's position in this list, plus one, is
		/// what the label column of ABMultiValue holds, so decoding depends on the query returning
		/// rows in a steady order.
		/// </summary>
		IList getDBPropertyLabelList()
		{
			List<string> sl = new List<string>();
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetPropertyLabelListSql))
			{
				while (dr.Read())
				{
					sl.Add((dr["value"] as string).ToLower());
				}
			}
			return sl;
		}

		/// <summary>
		/// Empty labels give 0. The label is looked up lowercased as plain text first, then in the
		/// _$!&lt;...&gt;!$_ wrapped form. Example: for the list [_$!&lt;home&gt;!$_, gym], Home
		/// misses as plain text, hits the wrapped form at position 0 and gives 1; Gym gives 2; an
		/// absent label gives -1 + 1 = 0, the no-label value.
		/// </summary>
		int getDBLabelIndex(string label)
		{
			if (string.IsNullOrEmpty(label))
				return 0;
			IList labels = getDBPropertyLabelList();
			int index = labels.IndexOf(label.ToLower());
			if (index < 0)
				index = labels.IndexOf("_$!<" + label.ToLower() + ">!$_");
			return index + 1;
		}

		/// <summary>
		/// Compares LabelName exactly and case-sensitively and keeps the last match, so a built-in
		/// label overrides a custom one with the same text. For Home the result is the RelatedName
		/// entry, the last Home in _systemLabels. Each call reads the label table through
		/// GetPropertyLabels.
		/// </summary>
		IPropertyLabel findLabel(string name)
		{
			IPropertyLabel label = null;
			foreach(IPropertyLabel tmplabel in this.GetPropertyLabels())
			{
				if (string.Compare(tmplabel.LabelName, name) == 0)
					label = tmplabel;
			}
			return label;
		}

		/// <summary>
		/// True when the text contains _$!&lt;, any characters, then &gt;!$_ anywhere, not only as
		/// the whole string. Used to hide wrapped values from custom labels and from sub-property
		/// results.
		/// </summary>
		bool IsLabelMatchKey(string label)
		{
			return System.Text.RegularExpressions.Regex.IsMatch(label, "_\\$!<(.*?)>!\\$_");
		}
		#endregion

		#region ISubProperty Implents
		/// <summary>
		/// Finds the parent UID in ABMultiValue by contact, kind and identifier, then returns every
		/// entry of that parent except wrapped values. A missing parent gives a null result, which
		/// Convert.ToInt32 turns into UID 0, so only entries with parent_id 0 would be returned.
		/// </summary>
		public ISubProperty[] GetSubPropertys(IPropertyId id)
		{
			List<ISubProperty> arrayInfo = new List<ISubProperty>();
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32)};
				parameters[0].Value = id.ContactId;
				parameters[1].Value = getDBPropertyKindFromPropertyKind(id.Kind);
				parameters[2].Value = id.Identifier;
				int pid = 0;
				object r = getRecordValueFromDB(sqlhelper, Constant.GetPropertyIdSql, parameters);
				if (!(r is DBNull))
					pid = Convert.ToInt32(r);
				SqliteParameter[] pars = new SqliteParameter[]
				{
					new SqliteParameter("@parentId",System.Data.DbType.Int32)
				
				};
				pars[0].Value = pid;
				using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetSubPropertySql, pars))
				{
					while (dr.Read())
					{
						// A NULL value is treated as an empty string and is still included.
						string s = dr["value"] as string ?? string.Empty;
						if (!this.IsLabelMatchKey(s))
						{
							ISubProperty sInfo = new CSubPropertyInfo(id, this.getSubPropertyKindFromKey(dr["key"]), s);

							arrayInfo.Add(sInfo);
						}
					}
				}
			}
			return arrayInfo.ToArray();
		}

		/// <summary>
		/// Returns the first non-wrapped entry for the kind's key, or null. The key is the kind's
		/// 1-based position in the lowercased key table: for a table [street, city], City gives key
		/// 2, and a kind missing from the table gives key 0.
		/// </summary>
		public ISubProperty GetSubProperty(IPropertyId propertyId, SubPropertyKind kind)
		{

			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32)};
				parameters[0].Value = propertyId.ContactId;
				parameters[1].Value = getDBPropertyKindFromPropertyKind(propertyId.Kind);
				parameters[2].Value = propertyId.Identifier;
				int pid = 0;
				object r = getRecordValueFromDB(sqlhelper, Constant.GetPropertyIdSql, parameters);
				if (!(r is DBNull))
					pid = Convert.ToInt32(r);
				SqliteParameter[] pars = new SqliteParameter[]
				{
					new SqliteParameter("@parentId",System.Data.DbType.Int32),
					new SqliteParameter("@key",System.Data.DbType.Int32)
				
				};
				pars[0].Value = pid;
				pars[1].Value = (this.getDBsubPropertyList()).IndexOf(this.getDBSubPropertyKindFromSubPropertyKind(kind).ToLower()) + 1;
				using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetSubPropertyWithKeySql, pars))
				{
					while (dr.Read())
					{
						string s = dr["value"] as string ?? string.Empty;
						if (!this.IsLabelMatchKey(s))
						{
							ISubProperty sInfo = new CSubPropertyInfo(propertyId, kind, s);
						
							return sInfo;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Like the other edits, this queues its progress, so on its own it triggers a
		/// write-back.
		/// </summary>
		public bool DeleteSubProperty(IPropertyId id, SubPropertyKind kind, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));
				bool bflag = false;
				#region 删除sub property
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32)};
					parameters[0].Value = id.ContactId;
					parameters[1].Value = getDBPropertyKindFromPropertyKind(id.Kind);
					parameters[2].Value = id.Identifier;
					int pid = 0;
					object r = getRecordValueFromDB(sqlhelper, Constant.GetPropertyIdSql, parameters);
					if (!(r is DBNull))
						pid = Convert.ToInt32(r);
					SqliteParameter[] pars = new SqliteParameter[]
				{
					new SqliteParameter("@parentId",System.Data.DbType.Int32),
					new SqliteParameter("@key",System.Data.DbType.Int32)};
					pars[0].Value = pid;
					// Same parent and key lookup as GetSubProperty; every entry with that pair is
					// deleted.
					pars[1].Value = (this.getDBsubPropertyList()).IndexOf(this.getDBSubPropertyKindFromSubPropertyKind(kind).ToLower()) + 1;
					int count = sqlhelper.ExecuteNonQuery(Constant.DeleteSubPropertySql, pars);
					bflag = count > 0;

				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Updates VALUE of the entry with this parent and key; no row is inserted, so the entry
		/// must already exist, for example from AddSubProperty.
		/// </summary>
		public bool EditSubProperty(ISubProperty subProperty, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));
				bool bflag = false;
				#region edit account's sub property
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32)};
					parameters[0].Value = subProperty.PropertyId.ContactId;
					parameters[1].Value = getDBPropertyKindFromPropertyKind(subProperty.PropertyId.Kind);
					parameters[2].Value = subProperty.PropertyId.Identifier;
					int pid = 0;
					object r = getRecordValueFromDB(sqlhelper, Constant.GetPropertyIdSql, parameters);
					if (!(r is DBNull))
						pid = Convert.ToInt32(r);
					SqliteParameter[] pars = new SqliteParameter[]
				{
					new SqliteParameter("@parentId",System.Data.DbType.Int32),
					new SqliteParameter("@key",System.Data.DbType.Int32),
					new SqliteParameter("@value",System.Data.DbType.String)
				};
					pars[0].Value = pid;
					pars[1].Value = (this.getDBsubPropertyList()).IndexOf(this.getDBSubPropertyKindFromSubPropertyKind(subProperty.Kind).ToLower()) + 1;
					pars[2].Value = subProperty.Value;
					int count = sqlhelper.ExecuteNonQuery(Constant.EditSubPropertySql, pars);
					bflag = count > 0;
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Inserts an entry with parent and key but no value, and returns an object holding an
		/// empty value. Nothing is queued, and the object is created even when the insert added no
		/// row.
		/// </summary>
		public bool AddSubProperty(IPropertyId propertyId, SubPropertyKind kind, out ISubProperty property)
		{
			bool bflag = false;
			#region add sub property
			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			{
				SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@recordId",DbType.Int32),
						new SqliteParameter("@property",DbType.Int32),
						new SqliteParameter("@identifier",DbType.Int32)};
				parameters[0].Value = propertyId.ContactId;
				parameters[1].Value = getDBPropertyKindFromPropertyKind(propertyId.Kind);
				parameters[2].Value = propertyId.Identifier;
				int pid = 0;
				object r = getRecordValueFromDB(sqlhelper, Constant.GetPropertyIdSql, parameters);
				if (!(r is DBNull))
				{
					pid = Convert.ToInt32(r);
				}
				SqliteParameter[] pars = new SqliteParameter[]
				{
					new SqliteParameter("@parentid",System.Data.DbType.Int32),
					new SqliteParameter("@key",System.Data.DbType.Int32)
				};
				pars[0].Value = pid;
				pars[1].Value = (this.getDBsubPropertyList()).IndexOf(this.getDBSubPropertyKindFromSubPropertyKind(kind).ToLower()) + 1;
				int count = sqlhelper.ExecuteNonQuery(Constant.AddSubPropertySql, pars);
				bflag = count > 0;
				property = new CSubPropertyInfo(propertyId, kind, string.Empty);
			}
			return bflag;
			#endregion
		}

		#endregion

		#region IPropertyLabel Implents
		/// <summary>
		/// Returns custom labels from ABMultiValueLabel first, skipping any stored in the wrapped
		/// form, then all of _systemLabels. Custom labels keep their stored case and are typed All.
		/// </summary>
		public IPropertyLabel[] GetPropertyLabels()
		{
			List<IPropertyLabel> labels = new List<IPropertyLabel>();

			using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
			using (SqliteDataReader dr = sqlhelper.ExecuteReader(Constant.GetLabelsSql))
			{
				while (dr.Read())
				{
					string c = dr["value"] as string;
					if (!this.IsLabelMatchKey(c))
					{
						IPropertyLabel info = new CPropertyLabelInfo(c, c, PropertyLabelType.All, PropertyLabelKind.Custom);

						labels.Add(info);
					}
				}
			}

			labels.AddRange(_systemLabels);
			return labels.ToArray();
		}

		/// <summary>
		/// Same last-match rule as findLabel, including the built-in labels.
		/// </summary>
		public IPropertyLabel GetPropertyLabel(string name)
		{
			return findLabel(name);
		}
		

		/// <summary>
		/// Runs the same insert as AddPropertyLabel with label.LabelName, so it adds a row rather
		/// than changing one, and it is queued like the other edits.
		/// </summary>
		public bool EditPropertyLabel(IPropertyLabel label, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));
				bool bflag = false;
				#region 编辑label
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@value",DbType.String)};
					parameters[0].Value = label.LabelName;
					int count = sqlhelper.ExecuteNonQuery(Constant.AddLabelSql, parameters);
					bflag = count > 0;
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}


		/// <summary>
		/// Removes label rows whose text equals name. ABMultiValue label positions are not
		/// renumbered here.
		/// </summary>
		public bool DeletePropertyLabel(string name, IProgress progress)
		{
			SuspendSync();
			try
			{
				_operationStack.Add(new OperationInfo(progress));
				bool bflag = false;
				#region 删除label
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@value",DbType.String)};
					parameters[0].Value = name;
					int count = sqlhelper.ExecuteNonQuery(Constant.DeleteLabelSql, parameters);
					bflag = count > 0;
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}

		/// <summary>
		/// Suspends and resumes sync but queues nothing, so on its own it does not trigger
		/// ReplaceDatabase; inside an outer SuspendSync it goes out with that batch. label is
		/// returned as a Custom label of type All even when the insert added no row.
		/// </summary>
		public bool AddPropertyLabel(string name, out IPropertyLabel label)
		{
			SuspendSync();
			try
			{
				bool bflag = false;
				#region add Label
				using (SqliteHelper sqlhelper = new SqliteHelper(this._device.FileRelayService.LocalContactPath))
				{
					SqliteParameter[] parameters = new SqliteParameter[] { 
						new SqliteParameter("@value",DbType.String)};
					parameters[0].Value = name;
					label = new CPropertyLabelInfo(name, name, PropertyLabelType.All, PropertyLabelKind.Custom);
					int count = sqlhelper.ExecuteNonQuery(Constant.AddLabelSql, parameters);
					bflag = count > 0;
				}
				return bflag;
				#endregion
			}
			finally
			{
				PerformSync();
			}
		}
		#endregion


		/// <summary>
		/// Does nothing; each read method opens its own connection.
		/// </summary>
		public void BeginRead()
		{

		}

		/// <summary>
		/// Does nothing, matching BeginRead.
		/// </summary>
		public void EndRead()
		{

		}

	}
}
