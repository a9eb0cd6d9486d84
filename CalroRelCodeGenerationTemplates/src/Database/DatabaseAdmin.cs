/*
 * Builds a single SQL Server script, as one string, from a Config object. TransformText first
 * writes a fixed block of admin tables and procedures, splicing the configured name and version
 * into Logon. It then walks config.Entities twice: the first pass emits per-entity CRUD procedures
 * plus procedures for each tabular section, and the second emits one _adm_getchanges procedure per
 * entity that returns changed rows as FOR XML EXPLICIT. Each piece is appended through Write, and
 * the accumulated text is returned at the end. The constructor must supply the Config before
 * TransformText runs, because every part of the output reads it.
 */
#pragma warning disable 1591

namespace CalroRel.CodeGeneration.Templates.Database
{
	
	using System;
	using CalroRel.DataSynchronization;
	using CalroRel.DataSynchronization.Providers;

#line default
#line hidden
	
	/// <summary>
	/// Class to produce the template output
	/// </summary>
	
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
	public class DatabaseAdmin : DatabaseAdminBase
	{
#line hidden

		/// <summary>
		/// Supplies every entity, field, schema and version value written into the script. The
		/// constructor sets it once, and TransformText reads it throughout without a null check, so
		/// a null Config fails with NullReferenceException at the first Logon value, after the
		/// fixed block has already been appended.
		/// </summary>
		private Config config;

		/// <summary>
		/// Appends the script piece by piece and returns the accumulated text. Every CREATE is
		/// followed by a GO line, so each procedure runs as its own batch, which SQL Server
		/// requires for CREATE PROCEDURE. The fixed block comes first and creates
		/// [admin].DeletedObjects, LastSyncTime and SyncSession, which the generated CRUD and
		/// getchanges procedures read and write.
		/// </summary>
		public virtual string TransformText()
		{
			// DeviceLog has a UNIQUE key on (StartTime, Login, DeviceId), so WriteLog fails when
			// the same triple is logged twice. BeginAsyncUploadSession inserts a session with the
			// current time, CommitAsyncUploadSession closes it with a status, and
			// CheckAsyncUploadSession reads the status back; an unknown id returns no row.
			// GetDeleted emits Tag 1 (root), Tag 2 (one per distinct entity) and Tag 3 (one per
			// id), all for entries whose DeletionDate is NULL. ORDER BY 4,2,1 sorts by entity
			// name, then Parent, then Tag, so the root row (NULL name) comes first and each entity
			// row precedes its ids.
			this.Write("\r\nCREATE TABLE [admin].DeviceLog(\r\n\t[StartTime] DATETIME NOT NULL,\r\n\t[EndTime] DATETIME NOT NULL,\r\n\t[FirstSync] BIT NOT NULL,\r\n\t[Direction] INT NOT NULL,\r\n\t[DeviceId] VARCHAR(150) NOT NULL,\r\n\t[Login] VARCHAR(50) NOT NULL,\r\n\t[UserId] UNIQUEIDENTIFIER NULL,\r\n\t[UserEMail] VARCHAR(100) NULL,\r\n\t[ContentLength] INT NOT NULL,\r\n\t[ContentType] VARCHAR(100) NOT NULL,\r\n\t[Accept] VARCHAR(100) NULL,\r\n\t[AcceptEncoding] VARCHAR(100) NULL,\r\n\t[Host] VARCHAR(250) NULL,\r\n\t[ConfigName] VARCHAR(250) NOT NULL,\r\n\t[ConfigVersion] VARCHAR(50) NOT NULL,\r\n\t[CoreVersion] VARCHAR(50) NOT NULL,\r\n\t[ResourceVersion] VARCHAR(50) NULL,\r\n\t[OutputContentLength] INT NOT NULL,\r\n\t[StatusCode] INT NOT NULL,\t\t\t\r\n\t[StatusDescription] VARCHAR(MAX) NULL\t\t\t\r\n)\r\nGO\r\nALTER TABLE [admin].DeviceLog ADD CONSTRAINT UQ_DeviceLog UNIQUE([StartTime],[Login],[DeviceId])\r\nGO\r\n\r\nCREATE PROCEDURE [admin].WriteLog \r\n\t@StartTime DATETIME,\r\n\t@EndTime DATETIME,\r\n\t@FirstSync BIT,\r\n\t@Direction INT,\r\n\t@DeviceId VARCHAR(150),\r\n\t@Login VARCHAR(50),\r\n\t@UserId UNIQUEIDENTIFIER,\r\n\t@UserEMail VARCHAR(100),\r\n\t@ContentLength INT,\r\n\t@ContentType VARCHAR(100),\r\n\t@Accept VARCHAR(100),\r\n\t@AcceptEncoding VARCHAR(100),\r\n\t@Host VARCHAR(250),\r\n\t@ConfigName VARCHAR(250),\r\n\t@ConfigVersion VARCHAR(50),\r\n\t@CoreVersion VARCHAR(50),\r\n\t@ResourceVersion VARCHAR(50),\r\n\t@OutputContentLength INT,\r\n\t@StatusCode INT,\t\t\t\r\n\t@StatusDescription VARCHAR(MAX)\t\r\nAS\r\nSET NOCOUNT ON\r\nINSERT INTO [admin].DeviceLog(\r\n\t[StartTime],\r\n\t[EndTime],\r\n\t[FirstSync],\r\n\t[Direction],\r\n\t[DeviceId],\r\n\t[Login],\r\n\t[UserId],\r\n\t[UserEMail],\r\n\t[ContentLength],\r\n\t[ContentType],\r\n\t[Accept],\r\n\t[AcceptEncoding],\r\n\t[Host],\r\n\t[ConfigName],\r\n\t[ConfigVersion],\r\n\t[CoreVersion],\r\n\t[ResourceVersion],\r\n\t[OutputContentLength],\r\n\t[StatusCode],\t\t\t\r\n\t[StatusDescription]\r\n)\r\nVALUES(\r\n\t@StartTime,\r\n\t@EndTime,\r\n\t@FirstSync,\r\n\t@Direction,\r\n\t@DeviceId,\r\n\t@Login,\r\n\t@UserId,\r\n\t@UserEMail,\r\n\t@ContentLength,\r\n\t@ContentType,\r\n\t@Accept,\r\n\t@AcceptEncoding,\r\n\t@Host,\r\n\t@ConfigName,\r\n\t@ConfigVersion,\r\n\t@CoreVersion,\r\n\t@ResourceVersion,\r\n\t@OutputContentLength,\r\n\t@StatusCode,\t\t\t\r\n\t@StatusDescription\t\r\n)\t\r\nGO\r\n\r\nCREATE TABLE [admin].AsyncUploadSession(\r\n\t[Id] UNIQUEIDENTIFIER PRIMARY KEY NONCLUSTERED,\r\n\t[StartTime] DATETIME NOT NULL,\r\n\t[EndTime] DATETIME NULL,\r\n\t[Status] VARCHAR(MAX) NULL\r\n)\r\nGO\r\n\r\nCREATE TABLE [admin].FileSystem(\r\n\t[Date] DATETIME PRIMARY KEY NONCLUSTERED,\r\n\t[Data] VARBINARY(MAX) NOT NULL,\r\n\t[CRC] VARCHAR(20) NOT NULL\r\n)\r\nGO\r\n\r\nCREATE TABLE [admin].LastSyncTime(\r\n\tLastTime DATETIME NOT NULL PRIMARY KEY NONCLUSTERED\r\n)\r\nGO\r\n\r\nCREATE TABLE [admin].SyncSession(\r\n\t[Id] UNIQUEIDENTIFIER PRIMARY KEY NONCLUSTERED,\r\n\tStartTime DATETIME NOT NULL,\r\n\tEndTime DATETIME NULL\r\n)\r\nGO\r\n\r\nCREATE TABLE [admin].DeletedObjects(\r\n\t[Id] UNIQUEIDENTIFIER PRIMARY KEY NONCLUSTERED,\r\n\t[Entity] VARCHAR(250) NOT NULL,\r\n\t[CreationDate] DATETIME NOT NULL,\r\n\t[DeletionDate] DATETIME NULL\r\n)\r\nGO\r\n\r\nCREATE TABLE [admin].Telegram(\t\r\n\t[Phone] VARCHAR(20) PRIMARY KEY NONCLUSTERED,\r\n\t[AuthKey] VARCHAR(4000) NOT NULL,\r\n\t[ServerSalt] BIGINT NULL\r\n)\r\nGO\r\n\r\nCREATE PROCEDURE [admin].SaveTelegramSettings @Phone VARCHAR(20), @AuthKey VARCHAR(4000), @ServerSalt BIGINT AS\r\n\tSET NOCOUNT ON\r\n\t\r\n\tIF EXISTS (SELECT * FROM [admin].Telegram WHERE [Phone] = @Phone)\r\n\t\tUPDATE [admin].Telegram SET AuthKey = @AuthKey, ServerSalt = @ServerSalt WHERE Phone = @Phone\r\n\tELSE\r\n\t\tINSERT INTO [admin].Telegram(Phone, AuthKey, ServerSalt) VALUES(@Phone, @AuthKey, @ServerSalt)\r\nGO\r\n\r\nCREATE PROCEDURE [admin].BeginAsyncUploadSession @SessionId UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tDECLARE @D DATETIME\r\n\tSET @D = GETDATE()\r\n\tINSERT INTO [admin].AsyncUploadSession([Id], [StartTime], [EndTime], [Status]) VALUES(@SessionId,@D,NULL,NULL)\r\nGO\r\n\r\nCREATE PROCEDURE [admin].CommitAsyncUploadSession @SessionId UNIQUEIDENTIFIER, @Status VARCHAR(MAX) AS\r\n\tSET NOCOUNT ON\r\n\tUPDATE [admin].AsyncUploadSession SET [EndTime] = GETDATE(), [Status] = @Status WHERE [Id] = @SessionId\r\nGO\r\n\r\nCREATE PROCEDURE [admin].CheckAsyncUploadSession @SessionId UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tSELECT ISNULL([Status],'') FROM [admin].AsyncUploadSession WHERE [Id] = @SessionId\r\nGO\r\n\r\nCREATE PROCEDURE [admin].BeginSyncSession @SessionId UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tDECLARE @D DATETIME\r\n\tSET @D = GETDATE()\r\n\tINSERT INTO [admin].SyncSession([Id], [StartTime], [EndTime]) VALUES(@SessionId,@D,NULL)\r\nGO\r\n\r\nCREATE PROCEDURE [admin].CommitSyncSession @SessionId UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tDECLARE @D DATETIME\r\n\tSELECT @D = StartTime FROM [admin].SyncSession WHERE [Id] = @SessionId\r\n\tIF @D IS NULL\r\n\t  RAISERROR('Session is not found', 16, 1)\r\n\tELSE\r\n\tBEGIN\r\n\t\tUPDATE [admin].LastSyncTime SET LastTime = @D\r\n\t\tUPDATE [admin].SyncSession SET EndTime = GETDATE() WHERE [Id] = @SessionId\r\n\tEND\r\nGO\r\n\r\nCREATE PROCEDURE [admin].GetDeleted AS\r\n\tSET NOCOUNT ON\r\n\r\n\tSELECT \r\n\t1 AS Tag, \r\n\tNULL AS Parent,\r\n\t'' AS [Root!1],\r\n\tNULL AS [Entity!2!Name],\r\n\tNULL AS [Row!3!Id]\r\n\r\n\tUNION ALL\r\n\r\n\tSELECT \r\n\t\t2 AS Tag, \r\n\t\t1 AS Parent,\r\n\t\tNULL AS [Root!1],\r\n\t\tT.[Name] AS [Entity!2!Name],\r\n\t\tNULL AS [Row!3!Id]\r\n\tFROM\r\n\t(\r\n\t\tSELECT DISTINCT [Entity] AS [Name]\r\n\t\tFROM [admin].[DeletedObjects] WHERE [DeletionDate] IS NULL\r\n\t) T\r\n\r\n\tUNION ALL\r\n\r\n\tSELECT \r\n\t\t3 AS Tag, \r\n\t\t2 AS Parent,\r\n\t\tNULL AS [Root!1],\r\n\t\tT.[Name] AS [Entity!2!Name],\r\n\t\tT.[Id] AS [Row!3!Id]\r\n\tFROM\r\n\t(\r\n\t\tSELECT [Entity] AS [Name], [Id]\r\n\t\tFROM [admin].[DeletedObjects] WHERE [DeletionDate] IS NULL\r\n\t) T\r\n\r\n\tORDER BY 4,2,1\r\n\r\n\tFOR XML EXPLICIT\r\nGO\r\n\r\nCREATE PROCEDURE [admin].[GetDeviceLog] AS\r\n\tSET NOCOUNT ON\r\n\r\n\tSELECT \r\n\t1 AS Tag, \r\n\tNULL AS Parent,\r\n\t'' AS [Root!1],\r\n\tNULL AS [Row!2!StartTime],\r\n\tNULL AS [Row!2!EndTime],\r\n\tNULL AS [Row!2!FirstSync],\r\n\tNULL AS [Row!2!Direction],\r\n\tNULL AS [Row!2!DeviceId],\r\n\tNULL AS [Row!2!Login],\r\n\tNULL AS [Row!2!UserId],\r\n\tNULL AS [Row!2!UserEMail],\r\n\tNULL AS [Row!2!ContentLength],\r\n\tNULL AS [Row!2!OutputContentLength],\r\n\tNULL AS [Row!2!ConfigName],\r\n\tNULL AS [Row!2!ConfigVersion],\r\n\tNULL AS [Row!2!CoreVersion],\r\n\tNULL AS [Row!2!ResourceVersion],\r\n\tNULL AS [Row!2!StatusCode],\r\n\tNULL AS [Row!2!StatusDescription]\r\n\r\n\tUNION ALL\r\n\r\n\tSELECT \r\n\t\t2 AS Tag, \r\n\t\t1 AS Parent,\r\n\t\tNULL AS [Root!1],\r\n\t\t[StartTime] AS [Row!2!StartTime],\r\n\t\t[EndTime] AS [Row!2!EndTime],\r\n\t\t[FirstSync] AS [Row!2!FirstSync],\r\n\t\t[Direction] AS [Row!2!Direction],\r\n\t\t[DeviceId] AS [Row!2!DeviceId],\r\n\t\t[Login] AS [Row!2!Login],\r\n\t\t[UserId] AS [Row!2!UserId],\r\n\t\t[UserEMail] AS [Row!2!UserEMail],\r\n\t\t[ContentLength] AS [Row!2!ContentLength],\r\n\t\t[OutputContentLength] AS [Row!2!OutputContentLength],\r\n\t\t[ConfigName] AS [Row!2!ConfigName],\r\n\t\t[ConfigVersion] AS [Row!2!ConfigVersion],\r\n\t\t[CoreVersion] AS [Row!2!CoreVersion],\r\n\t\t[ResourceVersion] AS [Row!2!ResourceVersion],\r\n\t\t[StatusCode] AS [Row!2!StatusCode],\r\n\t\t[StatusDescription] AS [Row!2!StatusDescription]\r\n\tFROM [admin].DeviceLog\r\n\r\n\tORDER BY 4,2,1\r\n\r\n\tFOR XML EXPLICIT\r\nGO\r\n\r\nCREATE PROCEDURE [admin].Logon @UserName VARCHAR(100), @UserPassword VARCHAR(100), @ConfigName VARCHAR(100), @ConfigVersion VARCHAR(100) AS\r\n\tSET NOCOUNT ON\r\n\tDECLARE @SConfigName VARCHAR(100), @SConfigVersion VARCHAR(100), @SConfigVersionMasked VARCHAR(100)\r\n\tSET @SConfigName = '");
			// Logon, whose header ends the previous literal, compares the client's @ConfigName and
			// @ConfigVersion against three values taken from config.ConfigVersion when the script
			// is generated. Each value is written between single quotes exactly as it stands, so
			// none of them may contain a quote character, or the procedure text no longer parses.
			this.Write(this.ToStringHelper.ToStringWithCulture(this.config.ConfigVersion.Name));
			this.Write("'\r\n\tSET @SConfigVersion = '");
			// @SConfigVersion appears only in the error message text; the actual version test uses
			// the masked value written next.
			this.Write(this.ToStringHelper.ToStringWithCulture(this.config.ConfigVersion.Version));
			this.Write("'\r\n\tSET @SConfigVersionMasked = '");
			// VersionMasked becomes the pattern on the right of LIKE, so any % or _ in it act as
			// wildcards. The check therefore passes when the client version matches that pattern,
			// not only when it equals Version exactly.
			this.Write(this.ToStringHelper.ToStringWithCulture(this.config.ConfigVersion.VersionMasked));
			// When the name and version check passes, Logon returns at most one Id and EMail from
			// [Catalog].[User] matching the user name, the password and Role 'SR'. Otherwise it
			// raises a severity-16 error that quotes the server's name and version. CheckUser
			// repeats the password match by Id. Adding UQ_Catalog_User_UserName fails if duplicate
			// user names already exist. RegisterPushToken updates Token when a row with the same
			// UserId, DeviceId, OS and Package exists, and inserts a row otherwise. GPS rows must
			// reference an existing user through FK_ADMIN_GPS_CATALOG_USER.
			this.Write("'\r\n\r\n\tIF @SConfigName <> @ConfigName OR NOT @ConfigVersion LIKE @SConfigVersionMasked\r\n\t\tRAISERROR('Invalid client version. The server configuration is \"%s ver.%s\"', 16, 1, @SConfigName, @SConfigVersion)\r\n\tELSE\r\n\t\tSELECT TOP 1 Id,EMail FROM [Catalog].[User] WHERE UserName=@UserName AND Password=@UserPassword AND Role='SR'\r\nGO\r\n\r\nCREATE PROCEDURE [admin].CheckUser @UserId UNIQUEIDENTIFIER, @UserPassword VARCHAR(100) AS\r\n\tSET NOCOUNT ON\r\n\tSELECT TOP 1 Id FROM [Catalog].[User] WHERE [Id]=@UserId AND Password=@UserPassword\r\nGO\r\n\r\nALTER TABLE [Catalog].[User] ADD CONSTRAINT UQ_Catalog_User_UserName UNIQUE([UserName])\r\nGO\r\n\r\n------------------------------------------------------------ Push ----------------------------------------------------------\r\n\r\nCREATE TABLE [admin].UserPushTokens(\r\n\t[UserId] UNIQUEIDENTIFIER NOT NULL,\r\n\t[DeviceId] VARCHAR(250) NOT NULL,\r\n\t[OS] VARCHAR(10) NOT NULL,\r\n\t[Package] VARCHAR(250) NOT NULL,\r\n\t[Token] VARCHAR(250) NOT NULL\r\n)\r\nGO\r\n\r\nALTER TABLE [admin].UserPushTokens ADD CONSTRAINT UQ_UserPushTokens UNIQUE([UserId],[DeviceId],[Token])\r\nGO\r\n\r\nCREATE PROCEDURE [admin].[GetUserPushTokens] @UserId UNIQUEIDENTIFIER\r\nAS\r\nSELECT [Token], [OS] FROM [admin].UserPushTokens WHERE [UserId] = @UserId\r\nGO\r\n\r\nCREATE PROCEDURE [admin].[RegisterPushToken] @UserId UNIQUEIDENTIFIER, @DeviceId VARCHAR(250), @OS VARCHAR(10), @Package VARCHAR(250), @Token VARCHAR(250)\r\nAS\r\nIF NOT EXISTS(SELECT * FROM [admin].[UserPushTokens] WHERE [UserId] = @UserId AND [DeviceId] = @DeviceId AND [OS] = @OS AND [Package] = @Package)\r\n\tINSERT INTO [admin].UserPushTokens([UserId],[DeviceId],[OS],[Package],[Token]) VALUES(@UserId, @DeviceId, @OS, @Package, @Token)\r\nELSE\r\n\tUPDATE [admin].UserPushTokens SET [Token] = @Token WHERE [UserId] = @UserId AND [DeviceId] = @DeviceId AND [OS] = @OS AND [Package] = @Package\r\nGO\r\n\r\n------------------------------------------------------------ GPS ----------------------------------------------------------\r\n\r\nCREATE TABLE [admin].GPS(\r\n\t[UserId] UNIQUEIDENTIFIER NOT NULL,\r\n\t[ServerTime] DATETIME NOT NULL,\r\n\t[BeginTime] DATETIME NOT NULL,\r\n\t[EndTime] DATETIME NOT NULL,\r\n\t[Latitude] DECIMAL(12,9) NOT NULL,\r\n\t[Longitude] DECIMAL(12,9) NOT NULL,\r\n\t[Speed] DECIMAL(6,2),\r\n\t[Direction] INT, \r\n\t[SatellitesCount] INT,\r\n\t[Altitude] DECIMAL(12,9)\r\n)\r\nGO\r\n\r\nALTER TABLE [admin].GPS ADD CONSTRAINT FK_ADMIN_GPS_CATALOG_USER FOREIGN KEY([UserId]) REFERENCES [Catalog].[User]([Id])\r\nGO\r\n\r\n---------------------------------------------------------CRUD OPERATIONS ----------------------------------------------------------\r\nGO\r\n\r\n");

			// First pass over the entities. For each one it emits _adm_insert, _adm_update,
			// _adm_markdelete, _adm_delete, _adm_exists and _adm_getnotexisting, then the
			// procedures for each of its tabular sections. Schema and Name are placed inside
			// brackets. KeyField is also written unbracketed in WHERE clauses and as a parameter
			// name, so it must be a plain identifier.
			foreach (Entity entity in this.config.Entities)
			{
				this.Write("\r\nCREATE PROCEDURE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("_adm_insert]\r\n\t");
				// Builds the parameter list as '@Name TYPE' for every field in entity.Fields, the
				// key included. A comma follows each field except the one LastField reports as
				// last. Ignoring tabs, fields A INT and B NVARCHAR(50) produce '@A INT,@B
				// NVARCHAR(50)'. The list is valid only if the field LastField accepts is the
				// final one enumerated.
				foreach (Field field in entity.Fields)
				{
					this.Write("\t@");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write(" ");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.SqlTypeShort));
					// The separator test runs per field name, so two fields sharing a name would
					// both be treated alike by LastField.
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t");
				}
				this.Write("AS\r\n\tSET NOCOUNT ON\r\n\tINSERT INTO [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("](\r\n\t\t");
				// The column list and the VALUES list below both walk entity.Fields in the same
				// order, so column i receives parameter i. Changing one loop without the other
				// misaligns the insert.
				foreach (Field field in entity.Fields)
				{
					this.Write("\t\t[");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("]");
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t\t");
				}
				this.Write("\t) \r\n\tVALUES\r\n\t(\r\n\t\t");
				foreach (Field field in entity.Fields)
				{
					this.Write("\t\t@");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t\t");
				}
				// _adm_update declares the same parameters as _adm_insert. The SET list that
				// follows assigns every field, the key included, from its own parameter.
				this.Write("\t)\r\nGO\r\n\r\nCREATE PROCEDURE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("_adm_update]\r\n\t");
				foreach (Field field in entity.Fields)
				{
					this.Write("\t@");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write(" ");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.SqlTypeShort));
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t");
				}
				this.Write("AS\r\n\tSET NOCOUNT ON\r\n\tUPDATE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("] SET\r\n\t\t");
				foreach (Field field in entity.Fields)
				{
					this.Write("\t\t[");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("] = @");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t\t");
				}
				this.Write("\tWHERE ");
				// Restricts the update to the row whose key column equals the key parameter.
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(" = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				// ' AND ( 1=0' seeds an OR chain, so each field can prepend ' OR ' without a
				// special first case; with no non-key fields the condition stays false and nothing
				// is updated. For each non-key field X the chain adds [X] <> @X OR ([X] IS NULL
				// AND NOT @X IS NULL) OR (NOT [X] IS NULL AND @X IS NULL). The row is therefore
				// rewritten only when some value differs, and a NULL to non-NULL switch counts as
				// a change even though <> alone yields UNKNOWN for it.
				this.Write(" AND\r\n\t( 1=0");
				foreach (Field field in entity.FieldsExceptKey)
				{
					// SQL Server rejects <> on NTEXT, so both sides are cast to NVARCHAR(MAX) for
					// such fields. The test is an ordinal match on the exact string "NTEXT" from
					// SqlTypeShort, so a type spelled in another case is not cast.
					bool ntext = field.SqlTypeShort.Equals("NTEXT");
					this.Write(ntext ? " OR CAST([" : " OR [");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write(ntext ? "] AS NVARCHAR(MAX)) <> CAST(@" : "] <> @");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write(ntext ? " AS NVARCHAR(MAX)) OR ([" : " OR ([");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("] IS NULL AND NOT @");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write(" IS NULL) OR (NOT [");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("] IS NULL AND @");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write(" IS NULL) ");
				}
				// After the conditional update, the procedure deletes the key's entry from
				// [admin].DeletedObjects whether or not any column changed. A saved row therefore
				// drops out of GetDeleted's output.
				this.Write(" )\r\n\tDELETE FROM [admin].[DeletedObjects] WHERE [Id] = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("\r\nGO\r\n\r\nCREATE PROCEDURE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("_adm_markdelete]\r\n\t");
				foreach (Field field in entity.Fields)
				{
					this.Write("\t@");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write(" ");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.SqlTypeShort));
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t");
				}
				// _adm_markdelete is an unconditional upsert: if a row with the key exists, every
				// field is overwritten; otherwise the row is inserted. It uses no change test,
				// unlike _adm_update.
				this.Write("AS\r\n\tSET NOCOUNT ON\r\n\tIF EXISTS(SELECT * FROM [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("] WHERE ");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(" = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(")\r\n\tUPDATE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("] SET\r\n\t\t");
				foreach (Field field in entity.Fields)
				{
					this.Write("\t\t[");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("] = @");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t\t");
				}
				this.Write("\tWHERE ");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(" = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("\r\n\tELSE\r\n\tINSERT INTO [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("]\r\n\t(\r\n\t\t");
				foreach (Field field in entity.Fields)
				{
					this.Write("\t\t[");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("]");
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t\t");
				}
				this.Write("\t)\r\n\tVALUES\r\n\t(\r\n\t\t");
				foreach (Field field in entity.Fields)
				{
					this.Write("\t\t@");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					if (!entity.LastField(field.Name))
						this.Write(",");
					this.Write("\t\t");
				}
				// The key is then recorded in DeletedObjects, with Entity set to 'Schema.Name' and
				// CreationDate set to now, but only when no entry exists yet, so repeated calls
				// keep the first CreationDate. DeletionDate stays NULL, which is exactly what
				// GetDeleted lists.
				this.Write("\t)\r\n\tIF NOT EXISTS(SELECT * FROM [admin].[DeletedObjects] WHERE [Id] = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(")\r\n\t\tINSERT INTO [admin].[DeletedObjects]([Id],[Entity],[CreationDate]) VALUES (@");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(",'");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write(".");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("',GETDATE())\r\nGO\r\n\r\nCREATE PROCEDURE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				// The key parameter is declared UNIQUEIDENTIFIER here regardless of the key
				// field's SqlTypeShort.
				this.Write("_adm_delete] @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				// The base-table DELETE is written after '--', so it becomes a SQL line comment in
				// the output and does not execute. The base row stays in place.
				this.Write(" UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n--\tDELETE FROM [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("] WHERE ");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(" = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				// The row's [Entity_tracking] entry is flagged as a tombstone, with
				// local_update_peer_key 0, update_scope_local_id NULL and last_change_datetime
				// now. Because update_scope_local_id becomes NULL, _adm_getchanges, which requires
				// a non-NULL value, no longer selects this row.
				this.Write("\r\n\tUPDATE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("_tracking] SET\r\n\t\t[sync_row_is_tombstone] = 1, \r\n\t\t[local_update_peer_key] = 0, \r\n\t\t[update_scope_local_id] = NULL, \r\n\t\t[last_change_datetime] = GETDATE() \r\n\tWHERE ");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(" = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				// Stamping DeletionDate closes the entry that _adm_markdelete opened, so
				// GetDeleted stops listing it.
				this.Write("\r\n\tUPDATE [admin].[DeletedObjects] SET [DeletionDate] = GETDATE() WHERE [Id] = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("\r\nGO\r\n\r\nCREATE PROCEDURE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("_adm_exists] @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				// Selects the key column of the matching row, so the caller gets one row when the
				// key exists and an empty result otherwise.
				this.Write(" UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tSELECT ");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(" FROM [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("] WHERE ");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write(" = @");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("\r\nGO\r\n\r\nCREATE PROCEDURE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				// _adm_getnotexisting reads every Row element anywhere in @Xml ('//Row') and takes
				// its Id attribute as UNIQUEIDENTIFIER. It returns, as FOR XML EXPLICIT, an Entity
				// element named 'Schema.Name' holding one Row for each Id with no match, found by
				// LEFT JOIN ... WHERE T2.Id IS NULL. ORDER BY 2,1 sorts by Parent and then Tag, so
				// the Tag 1 row, whose Parent is NULL, comes first. The join uses a column
				// literally named Id, not KeyField.
				this.Write("_adm_getnotexisting] @Xml XML AS\r\n\tSET NOCOUNT ON\r\n\tSELECT \r\n\t1 AS Tag, \r\n\tNULL AS Parent,\r\n\t'");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write(".");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("' AS [Entity!1!Name],\r\n\tNULL AS [Row!2!Id]\r\n\tUNION ALL\r\n\tSELECT \r\n\t\t2 AS Tag, \r\n\t\t1 AS Parent,\r\n\t\tNULL AS [Entity!1Name],\r\n\t\tT1.c.value('@Id','UNIQUEIDENTIFIER') AS [Row!2!Id]\r\n\tFROM @Xml.nodes('//Row') T1(c)\r\n\tLEFT JOIN [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("] T2 ON T2.Id = T1.c.value('@Id','UNIQUEIDENTIFIER')\r\n\tWHERE T2.Id IS NULL\r\n\tORDER BY 2,1\r\n\tFOR XML EXPLICIT\r\nGO\r\n\r\n");

				// For each tabular section, procedures are named Schema.Entity_Section_adm_*. They
				// act on table [Entity_Section], whose lines are tied to their owner through the
				// Ref column.
				foreach (TabularSection section in entity.TabularSections)
				{
					this.Write("\r\nCREATE PROCEDURE [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					this.Write("_adm_insert]\r\n\t");
					// The section _adm_insert takes FieldsExceptKey, so the section's key column
					// is not supplied by the caller. Commas are still decided by
					// section.LastField, so the last field of FieldsExceptKey must be the one
					// LastField reports as last.
					foreach (Field field in section.FieldsExceptKey)
					{
						this.Write("\t@");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write(" ");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.SqlTypeShort));
						if (!section.LastField(field.Name))
							this.Write(",");
						this.Write("\t");
					}
					this.Write("AS\r\n\tSET NOCOUNT ON\r\n\tINSERT INTO [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					this.Write("](\r\n\t\t");
					foreach (Field field in section.FieldsExceptKey)
					{
						this.Write("[");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write("]");
						if (!section.LastField(field.Name))
							this.Write(",");
					}
					this.Write("\t) \r\n\tVALUES\r\n\t(\r\n\t\t");
					// VALUES follows FieldsExceptKey in the same order as the column list above,
					// keeping columns and parameters aligned.
					foreach (Field field in section.FieldsExceptKey)
					{
						this.Write("@");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						if (!section.LastField(field.Name))
							this.Write(",");
					}
					this.Write("\t)\r\nGO\r\n\r\nCREATE PROCEDURE [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					// _adm_insert_batch takes @Ref and a READONLY table-valued parameter of type
					// [Schema].[T_Entity_Section], so that table type must exist when the
					// procedure is created.
					this.Write("_adm_insert_batch] @Ref UNIQUEIDENTIFIER, @Data [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[T_");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					this.Write("] READONLY\r\nAS\r\n\tSET NOCOUNT ON\r\n\tINSERT INTO [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					// [Ref] is always written first, so every following column is preceded by a
					// comma and no last-field test is needed. Only TabularFieldsExceptRefAndKey
					// are read from @Data.
					this.Write("](\r\n\t\t[Ref]");
					foreach (Field field in section.TabularFieldsExceptRefAndKey)
					{
						this.Write(",[");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write("]");
					}
					// Every @Data row is inserted with @Ref as its Ref, so all lines of one call
					// belong to the same owner, and any Ref column inside @Data is ignored.
					this.Write("\t)\r\n\tSELECT \r\n\t\t@Ref\r\n\t\t");
					foreach (Field field in section.TabularFieldsExceptRefAndKey)
					{
						this.Write(",[");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write("]");
					}
					this.Write("\t\tFROM @Data\r\nGO\r\n\r\nCREATE PROCEDURE [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					// _adm_clear removes every line whose Ref equals @Ref. Followed by
					// _adm_insert_batch, it replaces an owner's lines wholesale.
					this.Write("_adm_clear] @Ref UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tDELETE FROM [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					this.Write("] WHERE [Ref] = @Ref\r\nGO\r\n\r\n");

					// Procedures that address single lines are emitted only when the section has
					// key fields. They locate a line by Ref plus each field in TabularSectionKeys,
					// matched as ([K] = @K OR ([K] IS NULL AND @K IS NULL)), so a NULL key
					// parameter matches a stored NULL.
					if (section.HasTabularSectionKey)
					{
						this.Write("\r\nCREATE PROCEDURE [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						// Returns the FieldsExceptKey columns of every line with the given Ref.
						this.Write("_adm_selectkeys] @Ref UNIQUEIDENTIFIER AS\r\n\tSELECT ");
						foreach (Field field in section.FieldsExceptKey)
						{
							this.Write("[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("]");
							if (!section.LastField(field.Name))
								this.Write(",");
						}
						this.Write("\tFROM [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("] WHERE [Ref] = @Ref\r\nGO\r\n\r\nCREATE PROCEDURE [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("_adm_update]\r\n\t");
						foreach (Field field in section.FieldsExceptKey)
						{
							this.Write("\t@");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" ");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.SqlTypeShort));
							if (!section.LastField(field.Name))
								this.Write(",");
							this.Write("\t");
						}
						// The section _adm_update is an upsert keyed on Ref plus the section keys.
						// It refers to @Ref, so FieldsExceptKey must contain a field named Ref. If
						// a matching line exists, it is updated only when some field in
						// TabularFieldsExceptKeys differs, using the same null-aware OR chain as
						// the entity update. An existing but unchanged line therefore causes
						// neither an update nor an insert.
						this.Write("AS\r\n\tSET NOCOUNT ON\r\n\tIF EXISTS(SELECT * FROM [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("] WHERE [Ref] = @Ref");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write(" AND ([");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" OR ([");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" IS NULL))");
						}
						this.Write(")\r\n\tUPDATE [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("] SET\r\n\t\t");
						foreach (Field field in section.FieldsExceptKey)
						{
							this.Write("\t\t[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							if (!section.LastField(field.Name))
								this.Write(",");
							this.Write("\t\t");
						}
						this.Write("\tWHERE [Ref] = @Ref");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write(" AND ([");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" OR ([");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" IS NULL))");
						}
						// The change test skips the key fields, since those already matched in the
						// WHERE above.
						this.Write(" AND \r\n\t( 1=0");
						foreach (Field field in section.TabularFieldsExceptKeys)
						{
							bool ntext = field.SqlTypeShort.Equals("NTEXT");
							this.Write(ntext ? " OR CAST([" : " OR [");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(ntext ? "] AS NVARCHAR(MAX)) <> CAST(@" : "] <> @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(ntext ? " AS NVARCHAR(MAX)) OR ([" : " OR ([");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND NOT @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" IS NULL) OR (NOT [");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" IS NULL) ");
						}
						// The ELSE branch inserts a new line with every FieldsExceptKey value, in
						// the same column and parameter order as the section _adm_insert.
						this.Write(" )\r\n\tELSE\r\n\tINSERT INTO [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("](\r\n\t\t");
						foreach (Field field in section.FieldsExceptKey)
						{
							this.Write("[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("]");
							if (!section.LastField(field.Name))
								this.Write(",");
						}
						this.Write("\t) \r\n\tVALUES\r\n\t(\r\n\t\t");
						foreach (Field field in section.FieldsExceptKey)
						{
							this.Write("@");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							if (!section.LastField(field.Name))
								this.Write(",");
						}
						this.Write("\t)\r\nGO\r\n\r\nCREATE PROCEDURE [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("_adm_update_batch_all] @Ref UNIQUEIDENTIFIER, @Data [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[T_");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("] READONLY\r\nAS\r\n\tSET NOCOUNT ON\r\n\tUPDATE [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("] SET\r\n\t\t");
						foreach (Field field in section.TabularFieldsExceptRefAndKey)
						{
							this.Write("\t\t[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("]");
							if (!section.LastField(field.Name))
								this.Write(",");
							this.Write("\t\t");
						}
						this.Write("\tFROM [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						// Each stored line of @Ref is paired with the @Data row that has equal
						// keys. If @Data holds two rows with the same keys, SQL Server applies
						// only one of them to the target line, and which one is not defined.
						this.Write("] T\r\n\tJOIN @Data D ON T.Ref = @Ref");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write(" AND (T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] OR (T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL))");
						}
						// The WHERE adds the change test over TabularFieldsExceptRefAndKey, so
						// matched lines whose values are all equal are not written.
						this.Write("\tWHERE T.Ref = @Ref AND\r\n\t( 1=0");
						foreach (Field field in section.TabularFieldsExceptRefAndKey)
						{
							bool ntext = field.SqlTypeShort.Equals("NTEXT");
							this.Write(ntext ? " OR CAST(T.[" : " OR T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(ntext ? "] AS NVARCHAR(MAX)) <> CAST(D.[" : "] <> D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(ntext ? "] AS NVARCHAR(MAX)) OR (T.[" : "] OR (T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND NOT D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL) OR (NOT T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL)");
						}
						this.Write(" )\r\n\r\n\tINSERT INTO [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("](\r\n\t\t[Ref]");
						foreach (Field field in section.TabularFieldsExceptRefAndKey)
						{
							this.Write(",[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("]");
						}
						this.Write("\t)\r\n\tSELECT \r\n\t\t@Ref\r\n\t\t");
						foreach (Field field in section.TabularFieldsExceptRefAndKey)
						{
							this.Write(",D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("]");
						}
						// LEFT JOIN from @Data to the stored lines of @Ref. A NULL in T's section
						// KeyField marks a @Data row with no stored partner, and only those rows
						// are inserted, each with @Ref as its Ref. This test assumes the section
						// key column is never NULL in stored lines.
						this.Write("\t\tFROM @Data D\r\n\t\tLEFT JOIN [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("] T ON T.Ref = @Ref");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write(" AND (T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] OR (T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL))");
						}
						this.Write("\tWHERE T.[");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.KeyField));
						this.Write("] IS NULL\r\n\r\n\tDELETE FROM [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("]\r\n\tFROM [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						// LEFT JOIN from the stored lines of @Ref to @Data. Lines that found no
						// partner have NULL D key columns, and the WHERE deletes exactly those.
						this.Write("] T\r\n\tLEFT JOIN @Data D ON T.Ref = @Ref");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write(" AND (T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] OR (T.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL))");
						}
						this.Write("\tWHERE T.Ref = @Ref");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write(" AND D.[");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL");
						}
						this.Write("\t \r\nGO\r\n\r\nCREATE PROCEDURE [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						// The single-line _adm_delete takes @Ref plus one ',@K TYPE' parameter per
						// key field. It removes every line matching them null-aware, so all lines
						// that share those keys are deleted together.
						this.Write("_adm_delete] @Ref UNIQUEIDENTIFIER\r\n\t");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write("\t,@");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" ");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.SqlTypeShort));
							this.Write("\r\n\t");
						}
						this.Write("AS\r\n\tSET NOCOUNT ON\r\n\tDELETE FROM [");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
						this.Write("].[");
						this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
						this.Write("_");
						this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
						this.Write("]\r\n\tWHERE [Ref] = @Ref");
						foreach (Field field in section.TabularSectionKeys)
						{
							this.Write(" AND ([");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] = @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" OR ([");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write("] IS NULL AND @");
							this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
							this.Write(" IS NULL))");
						}
						this.Write("\t\r\nGO\r\n\r\n");
					}
					this.Write("\r\n");
				}
				this.Write("\r\n");
			}

			// Second pass over the entities: one _adm_getchanges per entity, reading LastSyncTime
			// and SyncSession created in the fixed block.
			this.Write("\r\n---------------------------------------------------------SYNC GETCHANGES ----------------------------------------------------------\r\nGO\r\n\r\n");

			// index numbers an entity's tabular sections from 1 in TabularSections order. It is
			// reset before each loop that uses it, so tag numbers and column positions line up
			// across the UNION ALL branches.
			int index = 0;
			foreach (Entity entity in this.config.Entities)
			{
				this.Write("\r\nCREATE PROCEDURE [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				// The change window runs from [admin].LastSyncTime.LastTime to the StartTime that
				// BeginSyncSession stored for @SessionId. CommitSyncSession later moves LastTime
				// to that StartTime, so the next window begins where this one started.
				// CommitSyncSession only UPDATEs LastSyncTime, and the script inserts no row into
				// it, so the table needs a row or 'Invalid interval' is raised. At severity 16
				// RAISERROR does not leave the procedure: with a NULL bound, BETWEEN matches
				// nothing, @Ids stays empty, and only the Tag 1 row is returned.
				this.Write("_adm_getchanges] @SessionId UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tDECLARE @DateFrom DATETIME, @DateTo DATETIME\r\n\tSELECT @DateFrom = LastTime FROM [admin].LastSyncTime\r\n\tSELECT @DateTo = StartTime FROM [admin].SyncSession WHERE [Id] = @SessionId\r\n\tIF @DateFrom IS NULL OR @DateTo IS NULL\r\n\t  RAISERROR('Invalid interval', 16, 1)\r\n\r\n\tDECLARE @Ids TABLE(Id UNIQUEIDENTIFIER)\r\n\tINSERT @Ids \r\n\tSELECT E.[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("] \r\n\tFROM [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("] E\r\n\tJOIN [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("_tracking] T ON T.[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("] = E.[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				// A row counts as changed when its tracking time falls inside the window, BETWEEN
				// including both ends, and update_scope_local_id is not NULL.
				this.Write("]\r\n\tWHERE T.[last_change_datetime] BETWEEN @DateFrom AND @DateTo AND (NOT T.update_scope_local_id IS NULL/* OR NOT T.create_scope_local_id IS NULL*/)\r\n\t");
				// Each section adds the Ref of every changed line, so an owner whose own row is
				// untouched is still returned when one of its lines changed. UNION, unlike UNION
				// ALL, removes the duplicate ids.
				foreach (TabularSection section in entity.TabularSections)
				{
					this.Write("\tUNION\r\n\tSELECT E.Ref \r\n\tFROM [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					this.Write("] E\r\n\tJOIN [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					this.Write("_tracking] T ON T.[");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.KeyField));
					this.Write("] = E.[");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.KeyField));
					this.Write("]\r\n\tWHERE T.[last_change_datetime] BETWEEN @DateFrom AND @DateTo AND (NOT T.update_scope_local_id IS NULL/* OR NOT T.create_scope_local_id IS NULL*/)\t\r\n\t");
				}
				// Every FOR XML EXPLICIT branch must have the same columns in the same order: Tag,
				// Parent, Entity!1!Name, Row!2!key, Row!2! per non-key field, one Section!k1 per
				// section, and Row!k2!field for each field of section k. With two sections A and
				// B, the tags are 1, 2, 11, 12, 21 and 22. This first branch is the single Tag 1
				// row, and its aliases name the columns for the whole UNION.
				this.Write("\r\n\tSELECT\r\n\t1 AS Tag, NULL AS Parent,\r\n\t'");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write(".");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				this.Write("' AS [Entity!1!Name],\r\n\tNULL AS [Row!2!");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("],\r\n\t");
				foreach (Field field in entity.FieldsExceptKey)
				{
					this.Write("NULL AS [Row!2!");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("]");
					if (!entity.LastField(field.Name))
						this.Write(",");
				}
				this.Write("\t");
				index = 0;
				this.Write("\t");
				foreach (TabularSection other in entity.TabularSections)
				{
					this.Write("\t\t");
					index++;
					// Writing index followed by a literal "1" gives column names such as [A!11]
					// for section 1 and [B!21] for section 2, matching the Tag values used below.
					this.Write("\t\t,NULL AS [");
					this.Write(this.ToStringHelper.ToStringWithCulture(other.Name));
					this.Write("!");
					this.Write(this.ToStringHelper.ToStringWithCulture(index));
					this.Write("1]\r\n\t\t");
				}
				this.Write("\t\t");
				index = 0;
				this.Write("\t\t");
				foreach (TabularSection other in entity.TabularSections)
				{
					this.Write("\t\t\t");
					index++;
					this.Write("\t\t\t");
					foreach (Field sectionField in other.Fields)
					{
						// Line columns follow the same scheme: section 1 fields become
						// [Row!12!Field], section 2 fields [Row!22!Field].
						this.Write("\t\t\t,NULL AS [Row!");
						this.Write(this.ToStringHelper.ToStringWithCulture(index));
						this.Write("2!");
						this.Write(this.ToStringHelper.ToStringWithCulture(sectionField.Name));
						this.Write("]\r\n\t\t");
					}
					this.Write("\t");
				}
				// The Tag 2 branch emits one element per changed id, under Parent 1. Its values
				// come from the entity row H joined to @Ids, and all section columns are NULL.
				this.Write("\r\n\tUNION ALL\r\n\r\n\tSELECT\r\n\t2 AS Tag, 1 AS Parent,\r\n\tNULL AS [Entity!1!Name],\r\n\tH.[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("] AS [Row!2!");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("],\r\n\t");
				foreach (Field field in entity.FieldsExceptKey)
				{
					this.Write("\t\t");
					// Fields that are not SimpleType are wrapped in ISNULL with a fixed GUID
					// literal. FOR XML EXPLICIT omits attributes whose value is NULL, so the wrap
					// keeps these attributes present on every row.
					if (field.SimpleType)
					{
						this.Write("H.[");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write("]");
					}
					if (!field.SimpleType)
					{
						this.Write("ISNULL(H.[");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write("],'00000000-0000-0000-0000-000000000000')");
					}
					this.Write(" AS [Row!2!");
					this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
					this.Write("]");
					if (!entity.LastField(field.Name))
						this.Write(",");
				}
				this.Write("\t");
				index = 0;
				this.Write("\t");
				foreach (TabularSection other in entity.TabularSections)
				{
					this.Write("\t\t");
					index++;
					this.Write("\t\t,NULL AS [");
					this.Write(this.ToStringHelper.ToStringWithCulture(other.Name));
					this.Write("!");
					this.Write(this.ToStringHelper.ToStringWithCulture(index));
					this.Write("1]\r\n\t\t");
				}
				this.Write("\t\t");
				index = 0;
				this.Write("\t\t");
				foreach (TabularSection other in entity.TabularSections)
				{
					this.Write("\t\t\t");
					index++;
					this.Write("\t\t\t");
					foreach (Field sectionField in other.Fields)
					{
						this.Write("\t\t\t,NULL AS [Row!");
						this.Write(this.ToStringHelper.ToStringWithCulture(index));
						this.Write("2!");
						this.Write(this.ToStringHelper.ToStringWithCulture(sectionField.Name));
						this.Write("]\r\n\t\t");
					}
					this.Write("\t");
				}
				this.Write("\tFROM [");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
				this.Write("].[");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
				// The join uses a column literally named Id on the entity table, not KeyField.
				this.Write("] H\r\n\tJOIN @Ids Ids ON Ids.Id = H.Id\r\n\r\n\t");
				index = 0;
				this.Write("\t");
				// For section k, two branches follow. Tag k1, with Parent 2, emits one row per id
				// from @Ids, so each owner gets a container element even when it has no lines. Tag
				// k2, with Parent k1, emits one row per line joined on T.Ref = Ids.Id. Both fill
				// Row!2!key with Ids.Id, so sorting keeps them right after their owner's Tag 2
				// row.
				foreach (TabularSection section in entity.TabularSections)
				{
					this.Write("\t");
					index++;
					this.Write("\r\n\tUNION ALL\r\n\r\n\tSELECT\r\n\t");
					this.Write(this.ToStringHelper.ToStringWithCulture(index));
					this.Write("1 AS Tag, 2 AS Parent,\r\n\tNULL AS [Entity!1!Name],\r\n\tIds.Id AS [Row!2!");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
					this.Write("],\r\n\t");
					foreach (Field field in entity.FieldsExceptKey)
					{
						this.Write("NULL AS [Row!2!");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write("]");
						if (!entity.LastField(field.Name))
							this.Write(",");
					}
					this.Write("\t");
					// A UNION takes column names from its first SELECT, so the aliases in these
					// branches are never used. Only the count and order of columns must match the
					// Tag 1 branch, which is why every unused column here is a NULL placeholder.
					foreach (TabularSection other in entity.TabularSections)
					{
						this.Write("\t\t,NULL AS [");
						this.Write(this.ToStringHelper.ToStringWithCulture(other.Name));
						this.Write("!");
						this.Write(this.ToStringHelper.ToStringWithCulture(index));
						this.Write("1]\r\n\t\t");
					}
					this.Write("\t\t");
					foreach (TabularSection other in entity.TabularSections)
					{
						this.Write("\t\t\t");
						foreach (Field sectionField in other.Fields)
						{
							this.Write("\t\t\t,NULL AS [Row!");
							this.Write(this.ToStringHelper.ToStringWithCulture(index));
							this.Write("2!");
							this.Write(this.ToStringHelper.ToStringWithCulture(sectionField.Name));
							this.Write("]\r\n\t\t");
						}
						this.Write("\t");
					}
					this.Write("\tFROM @Ids Ids\r\n\r\n\tUNION ALL\r\n\r\n\tSELECT\r\n\t");
					this.Write(this.ToStringHelper.ToStringWithCulture(index));
					this.Write("2 AS Tag, ");
					this.Write(this.ToStringHelper.ToStringWithCulture(index));
					this.Write("1 AS Parent,\r\n\tNULL AS [Entity!1!Name],\r\n\tIds.Id AS [Row!2!");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
					this.Write("],\r\n\t");
					foreach (Field field in entity.FieldsExceptKey)
					{
						this.Write("NULL AS [Row!2!");
						this.Write(this.ToStringHelper.ToStringWithCulture(field.Name));
						this.Write("]");
						if (!entity.LastField(field.Name))
							this.Write(",");
					}
					this.Write("\t");
					foreach (TabularSection other in entity.TabularSections)
					{
						this.Write("\t\t,NULL AS [");
						this.Write(this.ToStringHelper.ToStringWithCulture(other.Name));
						this.Write("!");
						this.Write(this.ToStringHelper.ToStringWithCulture(index));
						this.Write("1]\r\n\t\t");
					}
					this.Write("\t\t");
					foreach (TabularSection other in entity.TabularSections)
					{
						this.Write("\t\t\t");
						foreach (Field sectionField in other.Fields)
						{
							this.Write("\t\t\t");
							// Only the section being emitted takes real values from T. Every other
							// section's columns stay NULL placeholders, which keeps the column
							// count equal to the Tag 1 branch.
							if (other.Equals(section))
							{
								this.Write(" ,\r\n\t\t\t\t");
								if (sectionField.SimpleType)
								{
									this.Write("T.[");
									this.Write(this.ToStringHelper.ToStringWithCulture(sectionField.Name));
									this.Write("]");
								}
								if (!sectionField.SimpleType)
								{
									// The same ISNULL wrap as the header fields keeps non-simple
									// line attributes present even when the stored value is NULL.
									this.Write("ISNULL(T.[");
									this.Write(this.ToStringHelper.ToStringWithCulture(sectionField.Name));
									this.Write("],'00000000-0000-0000-0000-000000000000')");
								}
								this.Write(" [Row!");
								this.Write(this.ToStringHelper.ToStringWithCulture(index));
								this.Write("2!");
								this.Write(this.ToStringHelper.ToStringWithCulture(sectionField.Name));
								this.Write("]\r\n\t\t\t");
							}
							this.Write("\t\t\t");
							if (!other.Equals(section))
							{
								this.Write(" ,NULL AS [Row!");
								this.Write(this.ToStringHelper.ToStringWithCulture(index));
								this.Write("2!");
								this.Write(this.ToStringHelper.ToStringWithCulture(sectionField.Name));
								this.Write("]");
							}
							this.Write("\t\t");
						}
						this.Write("\t");
					}
					this.Write("\tFROM @Ids Ids\r\n\tJOIN [");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Schema));
					this.Write("].[");
					this.Write(this.ToStringHelper.ToStringWithCulture(entity.Name));
					this.Write("_");
					this.Write(this.ToStringHelper.ToStringWithCulture(section.Name));
					this.Write("] T ON T.Ref = Ids.Id\r\n\r\n\t");
				}
				// FOR XML EXPLICIT needs each child row to appear right after its parent. Sorting
				// by the owner's key and then Tag gives, for each id, the order 2, 11, 12, 12,
				// ..., 21, 22, ...; the Tag 1 row has a NULL key and sorts first. Within a
				// section, lines are ordered by [Row!k2!LineNumber], so every section's Fields
				// must include LineNumber, or ORDER BY names a column that does not exist.
				this.Write("\r\n\tORDER BY [Row!2!");
				this.Write(this.ToStringHelper.ToStringWithCulture(entity.KeyField));
				this.Write("], Tag ");
				// i + 1 reproduces the 1-based section index used when the tags and column names
				// were built.
				for (int i = 0; i < entity.TabularSections.Count; i++)
				{
					this.Write(",[Row!");
					this.Write(this.ToStringHelper.ToStringWithCulture((i + 1).ToString()));
					this.Write("2!LineNumber]");
				}
				this.Write("\r\n\tFOR XML EXPLICIT\r\nGO\r\n\r\n");
			}
			// Returns the text written by all the Write calls above as a single string.
			return this.GenerationEnvironment.ToString();
		}

		/// <summary>
		/// Stores the configuration TransformText reads. No script text is produced until
		/// TransformText is called.
		/// </summary>
		public DatabaseAdmin(Config config)
		{
			this.config = config;
		}
	}

#line default
#line hidden
}
#pragma warning restore 1591
