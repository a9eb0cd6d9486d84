/*
 * Renders a SQL Server script of stored procedures from the entity model in a Config, appending
 * text through the base class's Write and returning the accumulated GenerationEnvironment. A first
 * pass over config.Entities emits per entity an insert, a change-only update, a mark-delete
 * upsert, a soft delete, an exists check and a missing-id lookup. It then emits per tabular
 * section an insert, a table-valued batch insert and a clear, plus keyed update, batch sync and
 * delete procedures when the section has section keys. A second pass emits one getchanges
 * procedure per entity that returns changed header and section rows as FOR XML EXPLICIT.
 */
namespace CalroRel.CodeGeneration.Templates.Database2
{
    using System;
    using CalroRel;
    using CalroRel.Reverse;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "CRUD.tt"
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
    public class CRUD : CRUDBase
    {
#line hidden
        /// <summary>
        /// Model that drives all output; TransformText walks config.Entities twice and never
        /// changes it, so a null config fails at the first loop with a NullReferenceException.
        /// </summary>
        private Config config;

        /// <summary>
        /// Only stores the reference; nothing is rendered until TransformText is called.
        /// </summary>
        public CRUD(Config config)
        {
            this.config = config;
        }

        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText()
        {
            // Output is built by appending literal SQL fragments and model values in strict order,
            // so each Write must keep its place: moving one splits a keyword, identifier or
            // parameter list in the produced script.
            this.Write("\r\n");
            
            #line 3 "CRUD.tt"
  
	// First pass: every entity gets its full set of row-level procedures before the next entity
	// starts, so an entity's procedures stay together in the script.
	foreach(Entity e in config.Entities)
	{    
	
            
            #line default
            #line hidden
            // Procedure names are formed as [Schema].[Name_adm_insert]; the suffix after the
            // entity name is what tells the procedures apart, so the same suffixes recur below for
            // update, markdelete, delete, exists and getnotexisting.
            this.Write("\r\nCREATE PROCEDURE [");
            
            #line 8 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 8 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_adm_insert]\r\n\t");
            
            #line 9 "CRUD.tt"
  
		// Each field becomes "@Name TYPE," on its own line; the trailing comma after the last
		// field is absorbed by the fixed @_OfficeId parameter written next, so the parameter list
		// stays valid even when the entity has no fields.
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t@");
            
            #line 12 "CRUD.tt"
            // Field names are written with no prefix or quoting here, so the parameter name is
            // exactly "@" plus the field name, and the INSERT's VALUES list below refers back to
            // it the same way.
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 12 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            
            #line default
            #line hidden
            this.Write(",\r\n\t");
            
            #line 13 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // SET NOCOUNT ON stops the row-count messages from the INSERT being sent back to the
            // caller; every procedure in this script begins its body the same way.
            this.Write("\t@_OfficeId UNIQUEIDENTIFIER\r\nAS\r\n\tSET NOCOUNT ON\r\n\tINSERT INTO [");
            
            #line 16 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 16 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("](\r\n\t\t");
            
            #line 17 "CRUD.tt"
  
		// Column list for the INSERT; it walks e.Fields in the same order as the VALUES loop
		// below, which is what pairs each column with its own parameter, so the two loops must
		// stay in step.
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t\t[");
            
            #line 20 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("],\r\n\t\t");
            
            #line 21 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // Bookkeeping columns close the column list in a fixed order: office id, device scope
            // id and last-modified time; the VALUES list below supplies @_OfficeId, NULL and
            // SYSUTCDATETIME() in the same positions.
            this.Write("\t\t[_OfficeId],\r\n\t\t[_DeviceScopeId],\r\n\t\t[_LastModified]\r\n\t) \r\n\tVALUES\r\n\t(\r" +
                    "\n\t\t");
            
            #line 26 "CRUD.tt"
  
		// Values loop mirrors the column loop above field by field; for fields A and B the script
		// reads "[A],[B],[_OfficeId],..." against "@A,@B,@_OfficeId,...".
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t\t@");
            
            #line 29 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(",\r\n\t\t");
            
            #line 30 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // GO ends the batch before the next CREATE PROCEDURE, since SQL Server requires CREATE
            // PROCEDURE to be the first statement of its batch; without it the next procedure
            // would be parsed as part of this one's body.
            this.Write("\t\t@_OfficeId,\r\n\t\tNULL,\r\n\t\tSYSUTCDATETIME()\r\n\t)\r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 36 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 36 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // Update procedure takes the same parameter list as insert, one per field plus
            // @_OfficeId, so callers can use one parameter set for both.
            this.Write("_adm_update]\r\n\t");
            
            #line 37 "CRUD.tt"
  
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t@");
            
            #line 40 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 40 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            
            #line default
            #line hidden
            this.Write(",\r\n\t");
            
            #line 41 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // The UPDATE targets the entity table by schema and name, the same bracketed pair used
            // in the procedure name.
            this.Write("\t@_OfficeId UNIQUEIDENTIFIER\r\nAS\r\n\tSET NOCOUNT ON\r\n\tUPDATE [");
            
            #line 44 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 44 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("] SET\r\n\t\t");
            
            #line 45 "CRUD.tt"
  
		// SET covers every field in e.Fields, key included; the key is assigned its own value
		// because the WHERE clause below pins the row by that key.
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t\t[");
            
            #line 48 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = @");
            
            #line 48 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(",\r\n\t\t");
            
            #line 49 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // Each update re-stamps the row's office, clears _DeviceScopeId and sets _LastModified
            // to the current UTC time; the getchanges procedures later in the script select rows
            // by _LastModified and by these two columns.
            this.Write("\t\t[_OfficeId] = @_OfficeId,\r\n\t\t[_DeviceScopeId] = NULL,\r\n\t\t[_LastModified] =" +
                    " SYSUTCDATETIME()\r\n\tWHERE ");
            
            #line 53 "CRUD.tt"
            // The key column is written without brackets in the WHERE clause, unlike the SET list,
            // so the key name reaches SQL exactly as the model spells it.
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(" = @");
            
            #line 53 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            // The row is only updated if something differs: the office or any non-key field. A
            // call with identical values touches nothing, so _LastModified is not bumped and the
            // row does not show up again in a later getchanges window.
            this.Write(" AND\r\n\t([_OfficeId] <> @_OfficeId");
            
            #line 54 "CRUD.tt"
  
		// Change test runs over FieldsExceptKey only, since the key already matched in the WHERE
		// clause and cannot differ.
		foreach(Field f in e.FieldsExceptKey)
		{
			// string.Equals is an exact, case-sensitive match, so only a type spelled "NTEXT"
			// takes the cast path; SQL Server rejects <> on ntext operands, hence the cast to
			// NVARCHAR(MAX) on both sides.
			bool ntext = f.SqlTypeShort.Equals("NTEXT");
	
            
            #line default
            #line hidden
            // For a field Qty this emits " OR [Qty] <> @Qty OR ([Qty] IS NULL AND NOT @Qty IS
            // NULL) OR (NOT [Qty] IS NULL AND @Qty IS NULL) "; an NTEXT field Note gets
            // "CAST([Note] AS NVARCHAR(MAX)) <> CAST(@Note AS NVARCHAR(MAX))" as the first term.
            this.Write(ntext ? " OR CAST([" : " OR [");
            
            #line 57 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(ntext ? "] AS NVARCHAR(MAX)) <> CAST(@" : "] <> @");
            
            #line 57 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(ntext ? " AS NVARCHAR(MAX)) OR ([" : " OR ([");
            
            #line 57 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            // The two IS NULL pairs are needed because <> against NULL is unknown rather than
            // true, so a change from NULL to a value or from a value to NULL would otherwise never
            // count as a difference.
            this.Write("] IS NULL AND NOT @");
            
            #line 57 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" IS NULL) OR (NOT [");
            
            #line 57 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL AND @");
            
            #line 57 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" IS NULL) ");
            
            #line 57 "CRUD.tt"
        }
	
            
            #line default
            #line hidden
            // Closes the parenthesis opened before [_OfficeId] <> @_OfficeId, so the whole OR
            // chain is ANDed with the key match as one unit.
            this.Write(" )\r\n--\tDELETE FROM [admin].[DeletedObjects] WHERE [Id] = @");
            
            #line 60 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            // markdelete takes the full field list like insert and update, because when the row is
            // absent it inserts a complete row instead of failing.
            this.Write("\r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 63 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 63 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_adm_markdelete]\r\n\t");
            
            #line 64 "CRUD.tt"
  
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t@");
            
            #line 67 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 67 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            
            #line default
            #line hidden
            this.Write(",\r\n\t");
            
            #line 68 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // Upsert by key: IF EXISTS picks the UPDATE branch for a known row, otherwise the ELSE
            // INSERT below creates it, so the row ends up marked deleted either way.
            this.Write("\t@_OfficeId UNIQUEIDENTIFIER\r\nAS\r\n\tSET NOCOUNT ON\r\n\tIF EXISTS(SELECT * FROM [");
            
            #line 71 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 71 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("] WHERE ");
            
            #line 71 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(" = @");
            
            #line 71 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(")\r\n\tUPDATE [");
            
            #line 72 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 72 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("] SET\r\n\t\t");
            
            #line 73 "CRUD.tt"
  
		// Unlike the plain update, this SET has no change condition, so marking a row deleted
		// always rewrites it and refreshes _LastModified.
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t\t[");
            
            #line 76 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = @");
            
            #line 76 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(",\r\n\t\t");
            
            #line 77 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // _IsDeleted = 1 is what distinguishes this from the ordinary update; the row stays in
            // the table as a deleted marker rather than being removed.
            this.Write("\t\t[_OfficeId] = @_OfficeId,\r\n\t\t[_DeviceScopeId] = NULL,\r\n\t\t[_LastModified] =" +
                    " SYSUTCDATETIME(),\r\n\t\t[_IsDeleted] = 1\r\n\tWHERE ");
            
            #line 81 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(" = @");
            
            #line 81 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            // The INSERT branch lists the same bookkeeping columns as the UPDATE plus _IsDeleted,
            // so a row first seen through markdelete is born already deleted.
            this.Write("\r\n\tELSE\r\n\tINSERT INTO [");
            
            #line 83 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 83 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("]\r\n\t(\r\n\t\t");
            
            #line 85 "CRUD.tt"
  
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t\t[");
            
            #line 88 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("],\r\n\t\t");
            
            #line 89 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // Column tail here has four entries, one more than the plain insert, and the VALUES
            // tail below supplies @_OfficeId, NULL, SYSUTCDATETIME() and 1 in that order.
            this.Write("\t\t[_OfficeId],\r\n\t\t[_DeviceScopeId],\r\n\t\t[_LastModified],\r\n\t\t[_IsDeleted]\r" +
                    "\n\t)\r\n\tVALUES\r\n\t(\r\n\t\t");
            
            #line 95 "CRUD.tt"
  
		foreach(Field f in e.Fields)
		{
	
            
            #line default
            #line hidden
            this.Write("\t\t@");
            
            #line 98 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(",\r\n\t\t");
            
            #line 99 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // The literal 1 fills _IsDeleted in the same position as in the column list; the lines
            // after it are written as SQL comments and do not execute in the produced procedure.
            this.Write("\t\t@_OfficeId,\r\n\t\tNULL,\r\n\t\tSYSUTCDATETIME(),\r\n\t\t1\r\n\t)\r\n--\tIF NOT EXISTS(SELECT * FR" +
                    "OM [admin].[DeletedObjects] WHERE [Id] = @");
            
            #line 103 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(")\r\n--\t\tINSERT INTO [admin].[DeletedObjects]([Id],[Entity],[CreationDate]) VALUES" +
                    " (@");
            
            #line 104 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(",'");
            
            #line 104 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write(".");
            
            #line 104 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // delete takes only the office and the key, both as UNIQUEIDENTIFIER, so it fixes the
            // key type as a GUID regardless of the model's field type.
            this.Write("',GETDATE())\r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 107 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 107 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // The key parameter is named "@" plus e.KeyField, matching how the WHERE clause below
            // refers to it.
            this.Write("_adm_delete] @_OfficeId UNIQUEIDENTIFIER, @");
            
            #line 107 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(" UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tUPDATE [");
            
            #line 108 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 108 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // Deletion is soft: the row is kept, _IsDeleted set to 1 and the row re-stamped with
            // office, NULL device scope and current UTC time, so it falls inside the next
            // getchanges window.
            this.Write("] SET\r\n\t\t[_OfficeId] = @_OfficeId,\r\n\t\t[_DeviceScopeId] = NULL,\r\n\t\t[_LastModi" +
                    "fied] = SYSUTCDATETIME(),\r\n\t\t[_IsDeleted] = 1\t\r\n\tWHERE ");
            
            #line 112 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(" = @");
            
            #line 112 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("\r\n--\tUPDATE [admin].[DeletedObjects] SET [DeletionDate] = GETDATE() WHERE [Id] =" +
                    " @");
            
            #line 113 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("\r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 116 "CRUD.tt"
            // exists returns the key column for a matching row; an empty result set is how the
            // caller learns the row is absent.
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 116 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_adm_exists] @_OfficeId UNIQUEIDENTIFIER, @");
            
            #line 116 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            // The key column is written bare in both SELECT list and WHERE, the same as in the
            // update procedure.
            this.Write(" UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tSELECT ");
            
            #line 117 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(" FROM [");
            
            #line 117 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 117 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("] WHERE ");
            
            #line 117 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write(" = @");
            
            #line 117 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            // getnotexisting receives an XML list of ids and returns those missing from the table,
            // shaped by FOR XML EXPLICIT as one Entity element with Row children.
            this.Write("\r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 119 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 119 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // Tag 1 row is the single Entity element carrying "Schema.Name" as its Name attribute;
            // Parent NULL makes it the root of the explicit-mode tree.
            this.Write("_adm_getnotexisting] @_OfficeId UNIQUEIDENTIFIER, @Xml XML AS\r\n\tSET NOCOUNT ON" +
                    "\r\n\tSELECT \r\n\t1 AS Tag, \r\n\tNULL AS Parent,\r\n\t'");
            
            #line 123 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write(".");
            
            #line 123 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // Tag 2 rows come from @Xml.nodes('//Row'), one per Row element anywhere in the
            // document, reading each element's Id attribute as a UNIQUEIDENTIFIER.
            this.Write("' AS [Entity!1!Name],\r\n\tNULL AS [Row!2!Id]\r\n\tUNION ALL\r\n\tSELECT \r\n\t\t2 AS T" +
                    "ag, \r\n\t\t1 AS Parent,\r\n\t\tNULL AS [Entity!1Name],\r\n\t\tT1.c.value(\'@Id\',\'UNIQUEI" +
                    "DENTIFIER\') AS [Row!2!Id]\r\n\tFROM @Xml.nodes(\'//Row\') T1(c)\r\n\tLEFT JOIN [");
            
            #line 129 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 129 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // LEFT JOIN with WHERE T2.Id IS NULL keeps only ids with no table row. ORDER BY 2,1
            // sorts by Parent then Tag; SQL Server puts the NULL-parent Entity row first, which
            // FOR XML EXPLICIT needs before any child.
            this.Write("] T2 ON T2.Id = T1.c.value(\'@Id\',\'UNIQUEIDENTIFIER\')\r\n\tWHERE T2.Id IS NULL\r\n" +
                    "\tORDER BY 2,1\r\n\tFOR XML EXPLICIT\r\nGO\r\n\r\n");
            
            #line 132 "CRUD.tt"
  
		// Tabular sections live in their own tables named [Schema].[Entity_Section] and link to
		// the header row through a Ref column.
		foreach(TabularSection x in e.TabularSections)
		{
	
            
            #line default
            #line hidden
            this.Write("\r\nCREATE PROCEDURE [");
            
            #line 135 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 135 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 135 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("_adm_insert]\r\n\t");
            
            #line 136 "CRUD.tt"
  
		// Section procedures use FieldsExceptKey for their parameters, so the section's own key
		// column is never passed in.
		foreach(Field f in x.FieldsExceptKey)
		{
	
            
            #line default
            #line hidden
            this.Write("\t@");
            
            #line 139 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 139 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            
            #line default
            #line hidden
            this.Write(",\r\n\t");
            
            #line 140 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write("\t@_OfficeId UNIQUEIDENTIFIER\r\nAS\r\n\tSET NOCOUNT ON\r\n\tINSERT INTO [");
            
            #line 143 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 143 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 143 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("](\r\n\t\t");
            
            #line 144 "CRUD.tt"
  // Here the column list is written on one line as "[A],[B]," and closed by the fixed bookkeeping
  // columns that follow, the same trailing-comma scheme as the entity insert.
  foreach(Field f in x.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("[");
            
            #line 144 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("],");
            
            #line 144 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t[_OfficeId],\r\n\t\t[_DeviceScopeId],\r\n\t\t[_LastModified])\r\n\tVALUES\r\n\t(\r\n\t" +
                    "\t");
            
            #line 148 "CRUD.tt"
  // VALUES loop walks the same FieldsExceptKey sequence as the column loop, keeping each parameter
  // aligned with its column.
  foreach(Field f in x.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("@");
            
            #line 148 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 148 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // insert_batch loads many section rows for one header in one call through a
            // table-valued parameter.
            this.Write("\t\t@_OfficeId,\r\n\t\tNULL,\r\n\t\tSYSUTCDATETIME()\r\n\t)\r\nGO\r\n\r\nCREATE PROCEDU" +
                    "RE [");
            
            #line 155 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 155 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 155 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            // @Data uses a table type named [Schema].[T_Entity_Section]; SQL Server requires
            // table-valued parameters to be READONLY, so the procedure reads from it and never
            // changes it.
            this.Write("_adm_insert_batch] @_OfficeId UNIQUEIDENTIFIER, @Ref UNIQUEIDENTIFIER, @Data [");
            
            #line 155 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[T_");
            
            #line 155 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 155 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] READONLY\r\nAS\r\n\tSET NOCOUNT ON\r\n\tINSERT INTO [");
            
            #line 157 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 157 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 157 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            // Fixed columns come first here, [_OfficeId],[_LastModified],[Ref], and the SELECT
            // below supplies @_OfficeId, SYSUTCDATETIME(), @Ref in the same order.
            this.Write("](\r\n\t\t[_OfficeId],[_LastModified],[Ref]");
            
            #line 158 "CRUD.tt"
  // TabularFieldsExceptRefAndKey leaves out Ref, because every row's Ref comes from @Ref instead
  // of @Data, and the section key, so the table supplies that value itself.
  foreach(Field f in x.TabularFieldsExceptRefAndKey){
            
            #line default
            #line hidden
            this.Write(",[");
            
            #line 158 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 158 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // The select list repeats the same field loop in the same order as the column list,
            // each entry prefixed by its own comma, so the two lists line up column for column.
            this.Write("\t)\r\n\tSELECT \r\n\t\t@_OfficeId, SYSUTCDATETIME(), @Ref\r\n\t\t");
            
            #line 161 "CRUD.tt"
  foreach(Field f in x.TabularFieldsExceptRefAndKey){
            
            #line default
            #line hidden
            this.Write(",[");
            
            #line 161 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 161 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\tFROM @Data\r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 165 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 165 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 165 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            // clear removes every section row under one header in a single DELETE; @_OfficeId is
            // accepted but not used in the statement.
            this.Write("_adm_clear] @_OfficeId UNIQUEIDENTIFIER, @Ref UNIQUEIDENTIFIER AS\r\n\tSET NOC" +
                    "OUNT ON\r\n\tDELETE FROM [");
            
            #line 167 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 167 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 167 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] WHERE [Ref] = @Ref\r\nGO\r\n\r\n");
            
            #line 169 "CRUD.tt"
  // The remaining section procedures are emitted only for sections with section keys, since each
  // of them locates an individual section row by Ref plus those keys.
  if (x.HasTabularSectionKey){ 
            
            #line default
            #line hidden
            this.Write("\r\nCREATE PROCEDURE [");
            
            #line 171 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 171 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 171 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            // selectkeys returns the non-key columns of every section row for the given header.
            this.Write("_adm_selectkeys] @_OfficeId UNIQUEIDENTIFIER, @Ref UNIQUEIDENTIFIER AS\r\n\tSEL" +
                    "ECT ");
            
            #line 172 "CRUD.tt"
  foreach(Field f in x.FieldsExceptKey){ 
            
            #line default
            #line hidden
            this.Write("[");
            
            #line 172 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 172 "CRUD.tt"
  // LastField suppresses the comma after the final field, so the SELECT list reads "[A],[B]" with
  // nothing dangling before FROM.
  if(!x.LastField(f.Name)){ 
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 172 "CRUD.tt"
 } }
            
            #line default
            #line hidden
            this.Write("\tFROM [");
            
            #line 173 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 173 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 173 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            // The section update works as an upsert: update the matching row if its values differ,
            // otherwise insert.
            this.Write("] WHERE [Ref] = @Ref\r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 176 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 176 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 176 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("_adm_update]\r\n\t");
            
            #line 177 "CRUD.tt"
  foreach(Field f in x.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("\t@");
            
            #line 177 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 177 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            
            #line default
            #line hidden
            this.Write(",\r\n\t");
            
            #line 178 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write("\t@_OfficeId UNIQUEIDENTIFIER\r\nAS\r\n\tSET NOCOUNT ON\r\n\tIF EXISTS(SELECT * FROM " +
                    "[");
            
            #line 181 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 181 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 181 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] WHERE [Ref] = @Ref");
            
            #line 181 "CRUD.tt"
  // For each section key K this adds " AND ([K] = @K OR ([K] IS NULL AND @K IS NULL))"; plain =
  // never matches NULL to NULL, so the extra test lets a NULL key identify a row.
  foreach(Field  f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write(" AND ([");
            
            #line 181 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = @");
            
            #line 181 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" OR ([");
            
            #line 181 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL AND @");
            
            #line 181 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" IS NULL))");
            
            #line 181 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write(")\r\n\tUPDATE [");
            
            #line 182 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 182 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 182 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] SET\r\n\t\t");
            
            #line 183 "CRUD.tt"
  // The SET list walks FieldsExceptKey, the same fields passed as parameters, so every passed
  // value is written.
  foreach(Field f in x.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("\t\t[");
            
            #line 183 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = @");
            
            #line 183 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(",\r\n\t\t");
            
            #line 184 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // The UPDATE's WHERE repeats the Ref and null-aware key match used by IF EXISTS, so it
            // targets the same row the existence check found.
            this.Write("\t\t[_OfficeId] = @_OfficeId,\r\n\t\t[_DeviceScopeId] = NULL,\r\n\t\t[_LastModifie" +
                    "d] = SYSUTCDATETIME()\r\n\tWHERE [Ref] = @Ref");
            
            #line 188 "CRUD.tt"
  foreach(Field f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write(" AND ([");
            
            #line 188 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = @");
            
            #line 188 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" OR ([");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write("] IS NULL AND @");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write(" IS NULL))");
            
            #line 188 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write(" AND \r\n\t([_OfficeId] <> @_OfficeId");
            
            #line 189 "CRUD.tt"
  // Change detection for sections walks TabularFieldsExceptKeys, the fields that are not section
  // keys, using the same NTEXT cast rule as the entity update.
  foreach(Field f in x.TabularFieldsExceptKeys){
			bool ntext = f.SqlTypeShort.Equals("NTEXT");
            
            #line default
            #line hidden
            this.Write(ntext ? " OR CAST([" : " OR [");
            
            #line 191 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(ntext ? "] AS NVARCHAR(MAX)) <> CAST(@" : "] <> @");
            
            #line 191 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            // Same per-field pattern as the entity change test: a <> comparison plus two IS NULL
            // pairs so that changes to or from NULL still count.
            this.Write(ntext ? " AS NVARCHAR(MAX)) OR ([" : " OR ([");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write("] IS NULL AND NOT @");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write(" IS NULL) OR (NOT [");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write("] IS NULL AND @");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write(" IS NULL) ");
            
            #line 191 "CRUD.tt"
  }
            
            #line default
            #line hidden
            // ELSE binds to IF EXISTS, not to the change test, so when the row exists but nothing
            // differs neither the UPDATE changes a row nor the INSERT runs.
            this.Write(" )\r\n\tELSE\r\n\tINSERT INTO [");
            
            #line 194 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 194 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 194 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("](\r\n\t\t");
            
            #line 195 "CRUD.tt"
  foreach(Field f in x.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("[");
            
            #line 195 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("],");
            
            #line 195 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t[_OfficeId],\r\n\t\t[_DeviceScopeId],\r\n\t\t[_LastModified]\r\n\t) \r\n\tVALUES\r" +
                    "\n\t(\r\n\t\t");
            
            #line 200 "CRUD.tt"
  foreach(Field f in x.FieldsExceptKey){ 
            
            #line default
            #line hidden
            this.Write("@");
            
            #line 200 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 200 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // update_batch_all syncs one header's section rows with @Data in three steps: update
            // changed matches, insert unmatched data rows, then delete table rows missing from the
            // data.
            this.Write("\t\t@_OfficeId,\r\n\t\tNULL,\r\n\t\tSYSUTCDATETIME()\r\n\t)\r\nGO\r\n\r\nCREATE PROC" +
                    "EDURE [");
            
            #line 207 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 207 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 207 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("_adm_update_batch_all] @_OfficeId UNIQUEIDENTIFIER, @Ref UNIQUEIDENTIFIER, @Data" +
                    " [");
            
            #line 207 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[T_");
            
            #line 207 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 207 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            // UPDATE ... FROM joins the section table T to @Data D, so each matched table row
            // takes its values from its partner data row.
            this.Write("] READONLY\r\nAS\r\n\tSET NOCOUNT ON\r\n\tUPDATE [");
            
            #line 209 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 209 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 209 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] SET\r\n\t\t");
            
            #line 210 "CRUD.tt"
  // Every field except Ref and the section key is copied from D; Ref stays fixed by the join and
  // the key columns are excluded from this loop.
  foreach(Field f in x.TabularFieldsExceptRefAndKey){
            
            #line default
            #line hidden
            this.Write("\t\t[");
            
            #line 210 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = D.[");
            
            #line 210 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("],\r\n\t\t");
            
            #line 211 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write("\t\t[_OfficeId] = @_OfficeId,\r\n\t\t[_DeviceScopeId] = NULL,\r\n\t\t[_LastModified]" +
                    " = SYSUTCDATETIME()\r\n\tFROM [");
            
            #line 215 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 215 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 215 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            // The join restricts T to @Ref and then matches every section key between T and D,
            // treating two NULLs as equal, the same rule as the single-row procedures.
            this.Write("] T\r\n\tJOIN @Data D ON T.Ref = @Ref");
            
            #line 216 "CRUD.tt"
  foreach(Field f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write(" AND (T.[");
            
            #line 216 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = D.[");
            
            #line 216 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] OR (T.[");
            
            #line 216 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL AND D.[");
            
            #line 216 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL))");
            
            #line 216 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // Only rows whose office or any copied field differs are updated, so unchanged rows
            // keep their _LastModified.
            this.Write("\tWHERE T.Ref = @Ref AND\r\n\t(T.[_OfficeId] <> @_OfficeId");
            
            #line 217 "CRUD.tt"
  foreach(Field f in x.TabularFieldsExceptRefAndKey){
			bool ntext = f.SqlTypeShort.Equals("NTEXT");
            
            #line default
            #line hidden
            this.Write(ntext ? " OR CAST(T.[" : " OR T.[");
            
            #line 219 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(ntext ? "] AS NVARCHAR(MAX)) <> CAST(D.[" : "] <> D.[");
            
            #line 219 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(ntext ? "] AS NVARCHAR(MAX)) OR (T.[" : "] OR (T.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            // The two IS NULL pairs here compare the table value T with the incoming D value, so a
            // change between NULL and a value is caught in either direction.
            this.Write("] IS NULL AND NOT D.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write("] IS NULL) OR (NOT T.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write("] IS NULL AND D.[");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write("] IS NULL)");
            
            #line 219 "CRUD.tt"
  }
            
            #line default
            #line hidden
            // Insert step adds data rows with no table partner, stamping the header's @Ref, the
            // office, a NULL device scope and the current UTC time.
            this.Write(" )\r\n\r\n\tINSERT INTO [");
            
            #line 222 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 222 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 222 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("](\r\n\t\t[_OfficeId],[_DeviceScopeId],[_LastModified],[Ref]");
            
            #line 223 "CRUD.tt"
  // Column and select loops both walk TabularFieldsExceptRefAndKey in the same order, each field
  // prefixed with a comma after the fixed four.
  foreach(Field f in x.TabularFieldsExceptRefAndKey){ 
            
            #line default
            #line hidden
            this.Write(",[");
            
            #line 223 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 223 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t)\r\n\tSELECT \r\n\t\t@_OfficeId,\r\n\t\tNULL,\r\n\t\tSYSUTCDATETIME(),\r\n\t\t@Ref" +
                    "\r\n\t\t");
            
            #line 227 "CRUD.tt"
  foreach(Field f in x.TabularFieldsExceptRefAndKey){ 
            
            #line default
            #line hidden
            this.Write(",D.[");
            
            #line 227 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 227 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\tFROM @Data D\r\n\t\tLEFT JOIN [");
            
            #line 228 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 228 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 228 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] T ON T.Ref = @Ref");
            
            #line 228 "CRUD.tt"
  // The LEFT JOIN uses the same Ref plus null-aware key match as the update step, so a row counts
  // as new exactly when the update step could not find it.
  foreach(Field f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write(" AND (T.[");
            
            #line 228 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = D.[");
            
            #line 228 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] OR (T.[");
            
            #line 228 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL AND D.[");
            
            #line 228 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL))");
            
            #line 228 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // T's key column is NULL only on LEFT JOIN rows with no partner, so this keeps the
            // data rows that do not yet exist in the table.
            this.Write("\tWHERE T.[");
            
            #line 229 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.KeyField));
            
            #line default
            #line hidden
            // The delete step runs after the insert, so the rows just inserted already have
            // partners in @Data and are not removed.
            this.Write("] IS NULL\r\n\r\n\t--TODO\r\n\tDELETE FROM [");
            
            #line 232 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 232 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 232 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("]\r\n\tFROM [");
            
            #line 233 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 233 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 233 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] T\r\n\tLEFT JOIN @Data D ON T.Ref = @Ref");
            
            #line 234 "CRUD.tt"
  // Reverse direction from the insert: table rows are left-joined to @Data with the same key
  // match, so a table row without a data partner gets NULL D columns.
  foreach(Field f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write(" AND (T.[");
            
            #line 234 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = D.[");
            
            #line 234 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] OR (T.[");
            
            #line 234 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL AND D.[");
            
            #line 234 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL))");
            
            #line 234 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // Requiring every D key to be NULL keeps the table rows of this header that found no
            // partner in @Data, and those rows are the ones deleted.
            this.Write("\tWHERE T.Ref = @Ref");
            
            #line 235 "CRUD.tt"
  foreach(Field f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write(" AND D.[");
            
            #line 235 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] IS NULL");
            
            #line 235 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // Section delete removes one section row identified by header Ref and section keys,
            // unlike the header delete, which only marks rows.
            this.Write("\t \r\nGO\r\n\r\nCREATE PROCEDURE [");
            
            #line 238 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 238 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 238 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("_adm_delete] @_OfficeId UNIQUEIDENTIFIER, @Ref UNIQUEIDENTIFIER\r\n\t");
            
            #line 240 "CRUD.tt"
  // Each section key adds a ",@K TYPE" parameter line, with the comma leading so it attaches after
  // @Ref.
  foreach(Field f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write("\t,@");
            
            #line 240 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 240 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            
            #line default
            #line hidden
            this.Write("\r\n\t");
            
            #line 241 "CRUD.tt"
 }
            
            #line default
            #line hidden
            // The DELETE removes rows physically; the WHERE uses the null-aware key match, so a
            // NULL key parameter deletes the row whose key is NULL.
            this.Write("AS\r\n\tSET NOCOUNT ON\r\n\t--TODO\r\n\tDELETE FROM [");
            
            #line 245 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 245 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 245 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("]\r\n\tWHERE [Ref] = @Ref");
            
            #line 246 "CRUD.tt"
  // For each key K this appends " AND ([K] = @K OR ([K] IS NULL AND @K IS NULL))", the same
  // row-matching rule as the section update.
  foreach(Field f in x.TabularSectionKeys){
            
            #line default
            #line hidden
            this.Write(" AND ([");
            
            #line 246 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] = @");
            
            #line 246 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write(" OR ([");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write("] IS NULL AND @");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write(" IS NULL))");
            
            #line 246 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write("\t\r\nGO\r\n\r\n");
            
            #line 249 "CRUD.tt"
  } 
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 250 "CRUD.tt"
    }
	
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 251 "CRUD.tt"
  } 
            
            #line default
            #line hidden
            // A banner comment and GO separate the CRUD procedures from the getchanges procedures
            // that follow; the banner is a SQL comment and does nothing at run time.
            this.Write("\r\n---------------------------------------------------------SYNC GETCHANGES ----------------------------------------------------------\r\nGO\r\n\r\n");
            
            #line 257 "CRUD.tt"

	// index numbers the tabular sections 1, 2, ... within one entity; it is reset to 0 before each
	// section loop so that the same section gets the same number in every loop.
	int index=0;
	// Second pass over the same entities, in the same order, emitting one getchanges procedure
	// each.
	foreach(Entity e in config.Entities)
	{
	
            
            #line default
            #line hidden
            this.Write("\r\nCREATE PROCEDURE [");
            
            #line 262 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 262 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            // The window runs from the office's LastTime to the session's StartTime. If either
            // lookup finds nothing the variable stays NULL and RAISERROR with severity 16 reports
            // "Invalid interval".
            this.Write("_adm_getchanges] @SessionId UNIQUEIDENTIFIER AS\r\n\tSET NOCOUNT ON\r\n\tDECLARE @DateFr" +
                    "om DATETIME, @DateTo DATETIME, @OfficeId UNIQUEIDENTIFIER\r\n\tSELECT @DateTo = Sta" +
                    "rtTime, @OfficeId = OfficeId FROM [admin].SyncSession WHERE [Id] = @SessionId\r\n\t" +
                    "SELECT @DateFrom = LastTime FROM [admin].LastSyncTime WHERE OfficeId = @OfficeId" +
                    "\r\n\tIF @DateFrom IS NULL OR @DateTo IS NULL\r\n\t  RAISERROR(\'Invalid interval\', 16" +
                    ", 1)\r\n\r\n\tDECLARE @Ids TABLE(Id UNIQUEIDENTIFIER)\r\n\t");
            
            #line 270 "CRUD.tt"
 // Exactly one of this branch and the !OfficeDepended branch below is emitted, since their
 // conditions are complementary. Both fill @Ids with ids of headers whose row, or any section row,
 // changed inside the window.
 if(e.OfficeDepended){ 
            
            #line default
            #line hidden
            // Office-dependent entities take rows of this office that have a non-NULL
            // _DeviceScopeId. Every procedure above writes NULL there, so rows written through
            // them are never picked up here.
            this.Write("\tINSERT @Ids \r\n\tSELECT E.[");
            
            #line 271 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("] \r\n\tFROM [");
            
            #line 272 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 272 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("] E\r\n\tWHERE E.[_LastModified] BETWEEN @DateFrom AND @DateTo AND (E.[_OfficeId] =" +
                    " @OfficeId AND NOT E.[_DeviceScopeId] IS NULL)\r\n\t");
            
            #line 274 "CRUD.tt"
  // UNION, not UNION ALL, removes duplicates, so a header changed both itself and in a section, or
  // in two sections, lands in @Ids once and is returned once.
  foreach(TabularSection x in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\tUNION\r\n\tSELECT E.Ref \r\n\tFROM [");
            
            #line 276 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 276 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 276 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] E\r\n\tWHERE E.[_LastModified] BETWEEN @DateFrom AND @DateTo AND (E.[_OfficeId]" +
                    " = @OfficeId AND NOT E.[_DeviceScopeId] IS NULL)\t\r\n\t");
            
            #line 278 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 279 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\n\t");
            
            #line 281 "CRUD.tt"
 if(!e.OfficeDepended){ 
            
            #line default
            #line hidden
            // Entities that are not office-dependent take rows written by another office, or
            // carrying a device scope, within the window.
            this.Write("\tINSERT @Ids \r\n\tSELECT E.[");
            
            #line 282 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("] \r\n\tFROM [");
            
            #line 283 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 283 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("] E\r\n\tWHERE E.[_LastModified] BETWEEN @DateFrom AND @DateTo AND (E.[_OfficeId] " +
                    "<> @OfficeId OR NOT E.[_DeviceScopeId] IS NULL)\r\n\t");
            
            #line 285 "CRUD.tt"
  foreach(TabularSection x in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\tUNION\r\n\tSELECT E.Ref \r\n\tFROM [");
            
            #line 287 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 287 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 287 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] E\r\n\tWHERE E.[_LastModified] BETWEEN @DateFrom AND @DateTo AND (E.[_OfficeId]" +
                    " <> @OfficeId OR NOT E.[_DeviceScopeId] IS NULL)\t\r\n\t");
            
            #line 289 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 290 "CRUD.tt"
 }
             
            
            #line default
            #line hidden
            // First SELECT of the EXPLICIT union: the Tag 1 Entity row holding "Schema.Name". SQL
            // Server takes the UNION ALL column names from this first SELECT, so it defines every
            // column name the XML uses.
            this.Write("\r\n\tSELECT\r\n\t1 AS Tag, NULL AS Parent,\r\n\t\'");
            
            #line 294 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write(".");
            
            #line 294 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("\' AS [Entity!1!Name],\r\n\tNULL AS [Row!2!");
            
            #line 295 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("],\r\n\t");
            
            #line 296 "CRUD.tt"
  // One NULL column per non-key header field, named [Row!2!Field], so tag 2 rows have a slot for
  // each header attribute.
  foreach(Field f in e.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("NULL AS [Row!2!");
            
            #line 296 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 296 "CRUD.tt"
     // LastField drops the comma after the final header field, and every following section column
     // begins with its own leading comma.
     if(!e.LastField(f.Name)){
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 296 "CRUD.tt"
 } }
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 297 "CRUD.tt"
 // Reset before counting sections so the first section is 1 again for this entity.
 index=0; 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 298 "CRUD.tt"
  foreach(TabularSection x in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 299 "CRUD.tt"
 index++; 
            
            #line default
            #line hidden
            // index is written immediately before the literal "1", so section Items at index 1
            // gets [Items!11] and section Lines at index 2 gets [Lines!21], giving each section
            // element its own tag.
            this.Write("\t\t,NULL AS [");
            
            #line 300 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("!");
            
            #line 300 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("1]\r\n\t\t");
            
            #line 301 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 302 "CRUD.tt"
 // Reset again so the field columns below number sections from 1 in the same order as the element
 // columns above.
 index=0; 
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 303 "CRUD.tt"
  foreach(TabularSection x in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 304 "CRUD.tt"
 index++; 
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 305 "CRUD.tt"
  // Each field of section i becomes [Row!i2!Field], for example [Row!12!Qty] for index 1, so
  // section rows are Row elements with tag 12, 22 and so on.
  foreach(Field f in x.Fields){
            
            #line default
            #line hidden
            this.Write("\t\t\t,NULL AS [Row!");
            
            #line 305 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("2!");
            
            #line 305 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]\r\n\t\t");
            
            #line 306 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 307 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // Tag 2 rows are the changed headers under the Entity root, one per id, carrying the
            // key and the header fields as Row attributes.
            this.Write("\r\n\tUNION ALL\r\n\r\n\tSELECT\r\n\t2 AS Tag, 1 AS Parent,\r\n\tNULL AS [Entity!1!Name" +
                    "],\r\n\tH.[");
            
            #line 313 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("] AS [Row!2!");
            
            #line 313 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("],\r\n\t");
            
            #line 314 "CRUD.tt"
  // Header fields are read from H in the same order the Tag 1 SELECT declared them, which lines
  // the values up with their column names.
  foreach(Field f in e.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("H.[");
            
            #line 314 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] AS [Row!2!");
            
            #line 314 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 314 "CRUD.tt"
     if(!e.LastField(f.Name)){
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 314 "CRUD.tt"
 } }
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 315 "CRUD.tt"
 // The index restarts at 1 here, so the NULL section columns line up with the positions the Tag 1
 // SELECT declared.
 index=0; 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 316 "CRUD.tt"
  foreach(TabularSection x in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 317 "CRUD.tt"
 index++; 
            
            #line default
            #line hidden
            this.Write("\t\t,NULL AS [");
            
            #line 318 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("!");
            
            #line 318 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("1]\r\n\t\t");
            
            #line 319 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 320 "CRUD.tt"
 index=0; 
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 321 "CRUD.tt"
  foreach(TabularSection x in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 322 "CRUD.tt"
 index++; 
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 323 "CRUD.tt"
  foreach(Field f in x.Fields){
            
            #line default
            #line hidden
            this.Write("\t\t\t,NULL AS [Row!");
            
            #line 323 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("2!");
            
            #line 323 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]\r\n\t\t");
            
            #line 324 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 325 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // Joining @Ids on H.Id limits the header rows to those collected for this window.
            this.Write("\tFROM [");
            
            #line 326 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 326 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("] H\r\n\tJOIN @Ids Ids ON Ids.Id = H.Id\r\n\r\n\t");
            
            #line 329 "CRUD.tt"
 // Reset before the section pairs so index again counts 1, 2, ... in the same section order as the
 // column declarations.
 index=0; 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 330 "CRUD.tt"
  // Each section adds two SELECTs to the union: one section element per changed header, then that
  // section's rows beneath it.
  foreach(TabularSection x in e.TabularSections){ 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 331 "CRUD.tt"
 index++; 
            
            #line default
            #line hidden
            this.Write("\r\n\tUNION ALL\r\n\r\n\tSELECT\r\n\t");
            
            #line 337 "CRUD.tt"
            // The tag is index followed by "1": with index 1 this writes "11 AS Tag, 2 AS Parent",
            // placing the section element under the header row.
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("1 AS Tag, 2 AS Parent,\r\n\tNULL AS [Entity!1!Name],\r\n\tIds.Id AS [Row!2!");
            
            #line 338 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("],\r\n\t");
            
            #line 339 "CRUD.tt"
 foreach(Field f in e.FieldsExceptKey){
            
            #line default
            #line hidden
            // Header columns are NULL on section rows because only the key is needed to place them
            // under the right header.
            this.Write("NULL AS [Row!2!");
            
            #line 339 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 339 "CRUD.tt"
     if(!e.LastField(f.Name)){
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 339 "CRUD.tt"
 } }
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 340 "CRUD.tt"
 // Every section contributes placeholder columns here even though they are named with the current
 // index; only position and count must match the first SELECT, whose names are the ones used.
 foreach(TabularSection other in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t,NULL AS [");
            
            #line 341 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(other.Name));
            
            #line default
            #line hidden
            this.Write("!");
            
            #line 341 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("1]\r\n\t\t");
            
            #line 342 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 343 "CRUD.tt"
  foreach(TabularSection other in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 344 "CRUD.tt"
  foreach(Field f in other.Fields){
            
            #line default
            #line hidden
            this.Write("\t\t\t,NULL AS [Row!");
            
            #line 344 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("2!");
            
            #line 344 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]\r\n\t\t");
            
            #line 345 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 346 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // One section-element row per collected id is produced here, even for headers with no
            // rows in this section.
            this.Write("\tFROM @Ids Ids\r\n\r\n\tUNION ALL\r\n\r\n\tSELECT\r\n\t");
            
            #line 351 "CRUD.tt"
            // Section rows use tag index then "2" and parent index then "1": with index 2 this
            // writes "22 AS Tag, 21 AS Parent".
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("2 AS Tag, ");
            
            #line 351 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("1 AS Parent,\r\n\tNULL AS [Entity!1!Name],\r\n\tIds.Id AS [Row!2!");
            
            #line 352 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("],\r\n\t");
            
            #line 353 "CRUD.tt"
 foreach(Field f in e.FieldsExceptKey){
            
            #line default
            #line hidden
            this.Write("NULL AS [Row!2!");
            
            #line 353 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 353 "CRUD.tt"
     if(!e.LastField(f.Name)){
            
            #line default
            #line hidden
            this.Write(",");
            
            #line 353 "CRUD.tt"
 } }
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 354 "CRUD.tt"
 foreach(TabularSection other in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t,NULL AS [");
            
            #line 355 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(other.Name));
            
            #line default
            #line hidden
            this.Write("!");
            
            #line 355 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("1]\r\n\t\t");
            
            #line 356 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 357 "CRUD.tt"
  foreach(TabularSection other in e.TabularSections){
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 358 "CRUD.tt"
 foreach(Field f in other.Fields){
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 359 "CRUD.tt"
 // other.Equals(x) picks out the section this SELECT is about: its columns carry T's values, while
 // every other section's columns stay NULL in the same positions.
 if(other.Equals(x)){
            
            #line default
            #line hidden
            this.Write(" ,T.[");
            
            #line 359 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("] AS [Row!");
            
            #line 359 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("2!");
            
            #line 359 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 359 "CRUD.tt"
 }
            
            #line default
            #line hidden
            this.Write("\t\t\t");
            
            #line 360 "CRUD.tt"
 if(!other.Equals(x)){
            
            #line default
            #line hidden
            this.Write(" ,NULL AS [Row!");
            
            #line 360 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(index));
            
            #line default
            #line hidden
            this.Write("2!");
            
            #line 360 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("]");
            
            #line 360 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t\t");
            
            #line 361 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\t");
            
            #line 362 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // Section rows are joined to @Ids through Ref, so only rows of changed headers appear,
            // including unchanged rows of those headers.
            this.Write("\tFROM @Ids Ids\r\n\tJOIN [");
            
            #line 364 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            
            #line default
            #line hidden
            this.Write("].[");
            
            #line 364 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            
            #line default
            #line hidden
            this.Write("_");
            
            #line 364 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            
            #line default
            #line hidden
            this.Write("] T ON T.Ref = Ids.Id\r\n\r\n\t");
            
            #line 366 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // Sorting by key then Tag orders each header's rows 2, 11, 12, 21, 22, as FOR XML
            // EXPLICIT needs a parent before its children. The Tag 1 row has a NULL key and sorts
            // first.
            this.Write("\r\n\tORDER BY [Row!2!");
            
            #line 368 "CRUD.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            
            #line default
            #line hidden
            this.Write("], Tag ");
            
            #line 368 "CRUD.tt"
 // One extra sort column per section keeps rows of the same header and tag ordered by that
 // section's LineNumber column.
 for (int j=0; j<e.TabularSections.Count; j++){
			 
            
            #line default
            #line hidden
            this.Write(",[Row!");
            
            #line 369 "CRUD.tt"
            // (j+1) is written before "2!LineNumber", so j = 0 gives [Row!12!LineNumber], the
            // LineNumber column of section 1 as declared in the first SELECT.
            this.Write(this.ToStringHelper.ToStringWithCulture((j+1).ToString()));
            
            #line default
            #line hidden
            this.Write("2!LineNumber]");
            
            #line 369 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // FOR XML EXPLICIT builds the nested XML from the Tag, Parent and
            // Element!Tag!Attribute column names set up above, then GO ends this entity's batch.
            this.Write("\r\n\tFOR XML EXPLICIT\r\nGO\r\n\r\n");
            
            #line 373 "CRUD.tt"
 } 
            
            #line default
            #line hidden
            // Returns everything written during this call as one script string.
            return this.GenerationEnvironment.ToString();
        }
    }
}
