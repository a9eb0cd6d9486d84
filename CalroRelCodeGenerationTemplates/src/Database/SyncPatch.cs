/*
 * Generates a SQL script that redefines sync change-enumeration stored procedures. For each entity
 * in the config it writes one ALTER PROCEDURE for the entity's own table, then one for each of its
 * tabular sections, and ends each with a GO batch separator. Every piece of text goes through the
 * inherited Write, and the accumulated GenerationEnvironment text is returned at the end. Each
 * procedure right-joins a base table to its tracking table, derives peer timestamps and keys per
 * row, and keeps rows changed since a minimum timestamp. It also appends an optional filter
 * expression taken from the model.
 */
namespace CalroRel.CodeGeneration.Templates.Database
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
    public class SyncPatch : SyncPatchBase
    {
        /// <summary>
        /// The model that TransformText reads. It is assigned only by the constructor and holds the
        /// only state the output depends on.
        /// </summary>
        private Config config;

        /// <summary>
        /// The config is stored as given, with no null check, so a null config surfaces as a
        /// NullReferenceException when TransformText enumerates Entities.
        /// </summary>
        public SyncPatch(Config config)
        {
            this.config = config;
        }
        
        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText()
        {
            
            this.Write("\r\n");
 
// Each entity yields a main procedure named Schema.Name_selectchanges, followed by one procedure
// per tabular section.
foreach (Entity e in config.Entities)
{

            this.Write("\r\nALTER PROCEDURE [");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            // The four fixed sync parameters always come first. Filter parameters follow, each
            // prefixed by its own comma, so the list stays valid with zero or many of them.
            this.Write("_selectchanges]\r\n@sync_min_timestamp BigInt,\r\n@sync_scope_local_id Int,\r\n@sync_sc" +
                    "ope_restore_count Int,\r\n@sync_update_peer_key Int\r\n");

// Each filter parameter is written as ",@Name Type ". For example, a parameter Region with
// SqlTypeShort nvarchar(50) yields ",@Region nvarchar(50) ".
foreach (Parameter f in e.SyncFilterParameters)
{

            this.Write(",@");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write(" ");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            this.Write(" ");

}

            this.Write(" \r\nAS\r\nSELECT\r\n");

// Every column is written with a trailing comma, which is harmless because the fixed tracking
// columns always follow.
foreach (Field x in e.Fields)
{

// The key column is read from the tracking table because, after the right join, base columns are
// null for deleted rows. The match uses case-sensitive string.Equals, so a field named ID does not
// match a key named Id.
if (x.Name.Equals(e.KeyField))
{

            this.Write("[side].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            this.Write("],");

}

// This is the exact complement of the previous test, so each field is emitted once, from either
// side or base.
if (!x.Name.Equals(e.KeyField))
{

            this.Write("[base].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            this.Write("],");

}
 
}

            // When update_scope_local_id is null or belongs to another scope, the local timestamp
            // and local peer key are reported, with the key capped at the restore count. For
            // example, local key 7 with restore count 5 gives 5. Otherwise the scope-side values
            // are used. Create columns follow the same rule.
            this.Write("[side].[sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp] as sync" +
                    "_row_timestamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[" +
                    "update_scope_local_id] <> @sync_scope_local_id) then [side].[local_update_peer_t" +
                    "imestamp] else [side].[scope_update_peer_timestamp] end as sync_update_peer_time" +
                    "stamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[update_scop" +
                    "e_local_id] <> @sync_scope_local_id) then case when ([side].[local_update_peer_ke" +
                    "y] > @sync_scope_restore_count) then @sync_scope_restore_count else [side].[loca" +
                    "l_update_peer_key] end else [side].[scope_update_peer_key] end as sync_update_pe" +
                    "er_key,\r\ncase when ([side].[create_scope_local_id] is null or [side].[create_sc" +
                    "ope_local_id] <> @sync_scope_local_id) then [side].[local_create_peer_timestamp]" +
                    " else [side].[scope_create_peer_timestamp] end as sync_create_peer_timestamp,\r\nc" +
                    "ase when ([side].[create_scope_local_id] is null or [side].[create_scope_local_i" +
                    "d] <> @sync_scope_local_id) then case when ([side].[local_create_peer_key] > @syn" +
                    "c_scope_restore_count) then @sync_scope_restore_count else [side].[local_create_" +
                    "peer_key] end else [side].[scope_create_peer_key] end as sync_create_peer_key\r\nFR" +
                    "OM [");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            // A RIGHT JOIN keeps tracking rows that have no matching base row, so deleted rows
            // still appear with their tombstone flag.
            this.Write("] [base]\r\nRIGHT JOIN [");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            this.Write("_tracking] [side] ON [base].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            this.Write("] = [side].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            // Rows are kept when last changed by no scope or by another scope, or by this scope
            // but a different peer key, and only when the local update timestamp exceeds
            // @sync_min_timestamp.
            this.Write("]\r\nWHERE ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local" +
                    "_id] <> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_lo" +
                    "cal_id AND [side].[scope_update_peer_key] <> @sync_update_peer_key)) AND [side].[" +
                    "local_update_peer_timestamp] > @sync_min_timestamp\r\n");
// Only the empty string counts as no filter. A non-empty filter is ANDed with a tombstone escape,
// so deletions made by this scope or by no scope pass even if the filter would reject the now-null
// base columns.
if (e.SyncFilter != "")
{

            this.Write("AND ((");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilter));
            this.Write(") OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id] " +
                    "= @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL)))\r\n");

} else {

            // Without a filter, the tombstone clause is appended with OR directly after the
            // preceding AND expression.
            this.Write("OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id] =" +
                    " @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL))\r\n");

}

            this.Write("\r\nGO\r\n\r\n");
// Each tabular section gets its own procedure named Name_SectionName_selectchanges, built against
// tables with the same prefix.
foreach (TabularSection y in e.TabularSections)
{

            this.Write("\r\nALTER PROCEDURE [");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            this.Write("_");
            this.Write(this.ToStringHelper.ToStringWithCulture(y.Name));
            this.Write("_selectchanges]\r\n@sync_min_timestamp BigInt,\r\n@sync_scope_local_id Int,\r\n@" +
                    "sync_scope_restore_count Int,\r\n@sync_update_peer_key Int\r\n");

// Filter parameters for the section come from the section itself, not from the owning entity.
foreach (Parameter f in y.SyncFilterParameters)
{

            this.Write(",@");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            this.Write(" ");
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort));
            this.Write(" ");

}

            // The trailing space written after the last filter parameter, or the newline after the
            // fixed parameters, separates the parameter list from AS.
            this.Write("AS\r\nSELECT\r\n");

// Column selection mirrors the entity case, but compares against the section's own key field.
foreach (Field x in y.Fields)
{

if (x.Name.Equals(y.KeyField))
{

            this.Write("[side].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            this.Write("],");

}

if (!x.Name.Equals(y.KeyField))
{

            this.Write("[base].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(x.Name));
            this.Write("],");

}
 
}

            this.Write("[side].[sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp] as sync" +
                    "_row_timestamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[" +
                    "update_scope_local_id] <> @sync_scope_local_id) then [side].[local_update_peer_t" +
                    "imestamp] else [side].[scope_update_peer_timestamp] end as sync_update_peer_time" +
                    "stamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[update_scop" +
                    "e_local_id] <> @sync_scope_local_id) then case when ([side].[local_update_peer_ke" +
                    "y] > @sync_scope_restore_count) then @sync_scope_restore_count else [side].[loca" +
                    "l_update_peer_key] end else [side].[scope_update_peer_key] end as sync_update_pe" +
                    "er_key,\r\ncase when ([side].[create_scope_local_id] is null or [side].[create_sc" +
                    "ope_local_id] <> @sync_scope_local_id) then [side].[local_create_peer_timestamp]" +
                    " else [side].[scope_create_peer_timestamp] end as sync_create_peer_timestamp,\r\nc" +
                    "ase when ([side].[create_scope_local_id] is null or [side].[create_scope_local_i" +
                    "d] <> @sync_scope_local_id) then case when ([side].[local_create_peer_key] > @syn" +
                    "c_scope_restore_count) then @sync_scope_restore_count else [side].[local_create_" +
                    "peer_key] end else [side].[scope_create_peer_key] end as sync_create_peer_key\r\nFR" +
                    "OM [");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            this.Write("_");
            this.Write(this.ToStringHelper.ToStringWithCulture(y.Name));
            // The section table is inner-joined to its parent entity on [Ref] equal to the parent
            // key, which brings [parent] into scope for the section's filter text.
            this.Write("] [base]\r\nINNER JOIN [");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            this.Write("] [parent] ON [base].[Ref] = [parent].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField));
            // The section tracking table is then right-joined on the section key, so deleted
            // section rows still appear.
            this.Write("]\r\nRIGHT JOIN [");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
            this.Write("].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(e.Name));
            this.Write("_");
            this.Write(this.ToStringHelper.ToStringWithCulture(y.Name));
            this.Write("_tracking] [side] ON [base].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField));
            this.Write("] = [side].[");
            this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField));
            this.Write("]\r\nWHERE ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local" +
                    "_id] <> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_lo" +
                    "cal_id AND [side].[scope_update_peer_key] <> @sync_update_peer_key)) AND [side].[" +
                    "local_update_peer_timestamp] > @sync_min_timestamp\r\n");
// Sections use SyncFilterPatched rather than SyncFilter, with the same empty-string test and
// tombstone escape as the entity case.
if (y.SyncFilterPatched != "")
{

            this.Write("AND ((");
            this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterPatched));
            this.Write(") OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id] " +
                    "= @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL)))\r\n");

} else {

            this.Write("OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id] =" +
                    " @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL))\r\n");

}

            // A GO after each section procedure keeps every ALTER PROCEDURE in its own batch.
            this.Write("\r\nGO\r\n\r\n");
}

            this.Write("\r\n");
}
// The whole script accumulated across all entities and sections is returned as one string.
return this.GenerationEnvironment.ToString();
        }
    }
}
