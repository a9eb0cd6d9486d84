using System;
using System.CodeDom.Compiler;

namespace CalroRel.CodeGeneration.Templates.Database
{
   [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
   public class SyncPatch2 : SyncPatch2Base
   {
	   private Config config;
	   public SyncPatch2(Config config)
	   {
		   this.config = config;
	   }

   	    public virtual string TransformText()
	    {
		    

        		this.Write("\r\nCREATE TABLE [admin].SelectChangesLog(\r\n\tScopeId INT NOT NULL, \r\n\tTableName VARCHAR" +
                        "(250) NOT NULL, \r\n\tCreationDate DATETIME NOT NULL DEFAULT(GETDATE())\r\n)\r\nGO\r\nALTE" +
                        "R TABLE [admin].SelectChangesLog ADD CONSTRAINT UQ_SelectChangesLog_1 UNIQUE([Sco" +
                        "peId],[TableName],[CreationDate])\r\nGO\r\n\r\n");
foreach (Entity e in config.Entities){
 
        		this.Write("\r\nALTER PROCEDURE [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_selectchanges]\r\n@sync_min_timestamp BigInt,\r\n@sync_scope_local_id Int,\r\n@sync" +
                        "_scope_restore_count Int,\r\n@sync_update_peer_key Int\r\n");
foreach(Parameter f in e.SyncFilterParameters){
 
        		this.Write(",@");
        		this.Write(this.ToStringHelper.ToStringWithCulture(f.Name ));
        		this.Write(" ");
        		this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort ));
        		this.Write(" "); 
} 
        		this.Write(" \r\nAS\r\n--INSERT INTO [admin].SelectChangesLog([ScopeId],[TableName]) VALUES(@s" +
                        "ync_scope_local_id, '");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write(".");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("')\r\n\r\nIF @sync_min_timestamp = 0\r\n\r\nSELECT\r\n");
foreach(Field x in e.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("[side].[sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp] as sync_row_" +
                        "timestamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[update_s" +
                        "cope_local_id] <> @sync_scope_local_id) then [side].[local_update_peer_timestamp]" +
                        " else [side].[scope_update_peer_timestamp] end as sync_update_peer_timestamp,\r\ncas" +
                        "e when ([side].[update_scope_local_id] is null or [side].[update_scope_local_id" +
                        "] <> @sync_scope_local_id) then case when ([side].[local_update_peer_key] > @sync" +
                        "_scope_restore_count) then @sync_scope_restore_count else [side].[local_update_pee" +
                        "r_key] end else [side].[scope_update_peer_key] end as sync_update_peer_key,\r\ncase" +
                        " when ([side].[create_scope_local_id] is null or [side].[create_scope_local_id] <" +
                        "> @sync_scope_local_id) then [side].[local_create_peer_timestamp] else [side].[sco" +
                        "pe_create_peer_timestamp] end as sync_create_peer_timestamp,\r\ncase when ([side]." +
                        "[create_scope_local_id] is null or [side].[create_scope_local_id] <> @sync_scope_" +
                        "local_id) then case when ([side].[local_create_peer_key] > @sync_scope_restore_cou" +
                        "nt) then @sync_scope_restore_count else [side].[local_create_peer_key] end else [s" +
                        "ide].[scope_create_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [base]\r\nINNER JOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nWHERE ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local_" +
                        "id] <> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_local" +
                        "_id AND [side].[scope_update_peer_key] <> @sync_update_peer_key))\r\nAND (1=1 \r\n");
if (e.SyncFilter != "" && !e.SyncFilterIsComplicated){ 
            this.Write("AND ("); this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilter)); this.Write(")\r\n");
} 
if (e.SyncFilter != "" && e.SyncFilterIsComplicated){ 
        		this.Write("AND ([side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("] IN (SELECT Id FROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] WHERE ScopeId = @sync_scope_local_id AND IsNew = 0))\r\n");
} 
        		this.Write(")-- OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id" +
                        "] = @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL))\r\n\r\nELSE\r\n\r\nS" +
                        "ELECT\r\n");
foreach(Field x in e.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("[side].[sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp] as sync_row_" +
                        "timestamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[update_s" +
                        "cope_local_id] <> @sync_scope_local_id) then [side].[local_update_peer_timestamp]" +
                        " else [side].[scope_update_peer_timestamp] end as sync_update_peer_timestamp,\r\ncas" +
                        "e when ([side].[update_scope_local_id] is null or [side].[update_scope_local_id" +
                        "] <> @sync_scope_local_id) then case when ([side].[local_update_peer_key] > @sync" +
                        "_scope_restore_count) then @sync_scope_restore_count else [side].[local_update_pee" +
                        "r_key] end else [side].[scope_update_peer_key] end as sync_update_peer_key,\r\ncase" +
                        " when ([side].[create_scope_local_id] is null or [side].[create_scope_local_id] <" +
                        "> @sync_scope_local_id) then [side].[local_create_peer_timestamp] else [side].[sco" +
                        "pe_create_peer_timestamp] end as sync_create_peer_timestamp,\r\ncase when ([side]." +
                        "[create_scope_local_id] is null or [side].[create_scope_local_id] <> @sync_scope_" +
                        "local_id) then case when ([side].[local_create_peer_key] > @sync_scope_restore_cou" +
                        "nt) then @sync_scope_restore_count else [side].[local_create_peer_key] end else [s" +
                        "ide].[scope_create_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [base]\r\nRIGHT JOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nWHERE ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local_" +
                        "id] <> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_local" +
                        "_id AND [side].[scope_update_peer_key] <> @sync_update_peer_key)) AND [side].[local" +
                        "_update_peer_timestamp] > @sync_min_timestamp\r\nAND (1=1 \r\n");
if (e.SyncFilter != "" && !e.SyncFilterIsComplicated){ 
            this.Write("AND ("); this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilter)); this.Write(")\r\n");
} 
if (e.SyncFilter != "" && e.SyncFilterIsComplicated){ 
        		this.Write("AND ([side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("] IN (SELECT Id FROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] WHERE ScopeId = @sync_scope_local_id AND IsNew = 0))\r\n");
} 
        		this.Write(") OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id" +
                        "] = @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL) AND [side].[loc" +
                        "al_update_peer_timestamp] > @sync_min_timestamp)\r\n\r\n");
 if(e.SyncFilterIsComplicated) { 
        		this.Write("UNION\r\n\r\nSELECT\r\n");
foreach(Field x in e.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("T.IsNew - 1 as [sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp]" +
                        " + 1000000 as sync_row_timestamp,\r\n[side].[local_update_peer_timestamp] + 100000" +
                        "0 as sync_update_peer_timestamp,\r\ncase when ([side].[local_update_peer_key] > @s" +
                        "ync_scope_restore_count) then @sync_scope_restore_count else [side].[local_update" +
                        "_peer_key] end + 1000000 as sync_update_peer_key,\r\n[side].[local_create_peer_times" +
                        "tamp] as sync_create_peer_timestamp,\r\ncase when ([side].[local_create_peer_key] >" +
                        " @sync_scope_restore_count) then @sync_scope_restore_count else [side].[local_crea" +
                        "te_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [base]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] T ON T.Id = [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nWHERE T.ScopeId = @sync_scope_local_id AND T.IsNew > 0 AND \r\n([side].[update_sc" +
                        "ope_local_id] IS NULL OR [side].[update_scope_local_id] <> @sync_scope_local_id OR" +
                        " ([side].[update_scope_local_id] = @sync_scope_local_id AND [side].[scope_update_p" +
                        "eer_key] <> @sync_update_peer_key))\r\nAND ([side].[update_scope_local_id] <> @sync" +
                        "_scope_local_id OR [side].[update_scope_local_id] IS NULL)\r\n");
 } 
        		this.Write("\r\nGO\r\n\r\n");
foreach(TabularSection y in e.TabularSections){
 
        		this.Write("\r\nALTER PROCEDURE [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_selectchanges]\r\n@sync_min_timestamp BigInt,\r\n@sync_scope_local_id Int,\r\n@sync" +
                        "_scope_restore_count Int,\r\n@sync_update_peer_key Int\r\n");
foreach(Parameter f in y.SyncFilterParameters){
 
        		this.Write(",@");
        		this.Write(this.ToStringHelper.ToStringWithCulture(f.Name ));
        		this.Write(" ");
        		this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlTypeShort ));
        		this.Write(" "); 
} 
        		this.Write("AS\r\nIF @sync_min_timestamp = 0\r\n\r\nSELECT\r\n");
foreach(Field x in y.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("[side].[sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp] as sync_row_" +
                        "timestamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[update_s" +
                        "cope_local_id] <> @sync_scope_local_id) then [side].[local_update_peer_timestamp]" +
                        " else [side].[scope_update_peer_timestamp] end as sync_update_peer_timestamp,\r\ncas" +
                        "e when ([side].[update_scope_local_id] is null or [side].[update_scope_local_id" +
                        "] <> @sync_scope_local_id) then case when ([side].[local_update_peer_key] > @sync" +
                        "_scope_restore_count) then @sync_scope_restore_count else [side].[local_update_pee" +
                        "r_key] end else [side].[scope_update_peer_key] end as sync_update_peer_key,\r\ncase" +
                        " when ([side].[create_scope_local_id] is null or [side].[create_scope_local_id] <" +
                        "> @sync_scope_local_id) then [side].[local_create_peer_timestamp] else [side].[sco" +
                        "pe_create_peer_timestamp] end as sync_create_peer_timestamp,\r\ncase when ([side]." +
                        "[create_scope_local_id] is null or [side].[create_scope_local_id] <> @sync_scope_" +
                        "local_id) then case when ([side].[local_create_peer_key] > @sync_scope_restore_cou" +
                        "nt) then @sync_scope_restore_count else [side].[local_create_peer_key] end else [s" +
                        "ide].[scope_create_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("] [base]\r\nINNER JOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [parent] ON [base].[Ref] = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nINNER JOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("]\r\nWHERE ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local_" +
                        "id] <> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_local" +
                        "_id AND [side].[scope_update_peer_key] <> @sync_update_peer_key))\r\nAND (1=1 \r\n");
if (y.SyncFilterPatched != "" && (!y.SyncFilterIsComplicated && !e.SyncFilterIsComplicated)){ 
            this.Write("AND (("); this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterPatched)); this.Write(") OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id] = @sy" +
                        "nc_scope_local_id OR [side].[update_scope_local_id] IS NULL)))\r\n");
} 
if (e.SyncFilter != "" && e.SyncFilterIsComplicated){ 
        		this.Write("AND ([parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("] IN (SELECT Id FROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] WHERE ScopeId = @sync_scope_local_id AND IsNew = 0))\r\n");
} 
if (y.SyncFilter != "" && y.SyncFilterIsComplicated){ 
        		this.Write("AND ([base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterColumn ));
        		this.Write("] IN (SELECT Id FROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_filterids] WHERE ScopeId = @sync_scope_local_id AND IsNew = 0))\r\n");
} 
        		this.Write(")-- OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id" +
                        "] = @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL))\r\n\r\nELSE\r\n\r\nS" +
                        "ELECT\r\n");
foreach(Field x in y.Fields){if(x.Name.Equals(y.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(y.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("[side].[sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp] as sync_row_" +
                        "timestamp,\r\ncase when ([side].[update_scope_local_id] is null or [side].[update_s" +
                        "cope_local_id] <> @sync_scope_local_id) then [side].[local_update_peer_timestamp]" +
                        " else [side].[scope_update_peer_timestamp] end as sync_update_peer_timestamp,\r\ncas" +
                        "e when ([side].[update_scope_local_id] is null or [side].[update_scope_local_id" +
                        "] <> @sync_scope_local_id) then case when ([side].[local_update_peer_key] > @sync" +
                        "_scope_restore_count) then @sync_scope_restore_count else [side].[local_update_pee" +
                        "r_key] end else [side].[scope_update_peer_key] end as sync_update_peer_key,\r\ncase" +
                        " when ([side].[create_scope_local_id] is null or [side].[create_scope_local_id] <" +
                        "> @sync_scope_local_id) then [side].[local_create_peer_timestamp] else [side].[sco" +
                        "pe_create_peer_timestamp] end as sync_create_peer_timestamp,\r\ncase when ([side]." +
                        "[create_scope_local_id] is null or [side].[create_scope_local_id] <> @sync_scope_" +
                        "local_id) then case when ([side].[local_create_peer_key] > @sync_scope_restore_cou" +
                        "nt) then @sync_scope_restore_count else [side].[local_create_peer_key] end else [s" +
                        "ide].[scope_create_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("] [base]\r\nINNER JOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [parent] ON [base].[Ref] = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nRIGHT JOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("]\r\nWHERE ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local_" +
                        "id] <> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_local" +
                        "_id AND [side].[scope_update_peer_key] <> @sync_update_peer_key)) AND [side].[local" +
                        "_update_peer_timestamp] > @sync_min_timestamp\r\nAND (1=1 \r\n");
if (y.SyncFilterPatched != "" && (!y.SyncFilterIsComplicated && !e.SyncFilterIsComplicated)){ 
            this.Write("AND (("); this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterPatched)); this.Write(") OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id] = @sy" +
                        "nc_scope_local_id OR [side].[update_scope_local_id] IS NULL)))\r\n");
} 
if (e.SyncFilter != "" && e.SyncFilterIsComplicated){ 
        		this.Write("AND ([parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("] IN (SELECT Id FROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] WHERE ScopeId = @sync_scope_local_id AND IsNew = 0))\r\n");
} 
if (y.SyncFilter != "" && y.SyncFilterIsComplicated){ 
        		this.Write("AND ([base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterColumn ));
        		this.Write("] IN (SELECT Id FROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_filterids] WHERE ScopeId = @sync_scope_local_id AND IsNew = 0))\r\n");
} 
        		this.Write(") OR ([side].[sync_row_is_tombstone] = 1 AND ([side].[update_scope_local_id]" +
                        " = @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL) AND [side].[loc" +
                        "al_update_peer_timestamp] > @sync_min_timestamp)\r\n\r\n");
 if (y.SyncFilterPatched != "" && e.SyncFilterIsComplicated){ 
        		this.Write("/*\r\nUNION\r\n\r\nSELECT\r\n");
foreach(Field x in y.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("T.IsNew - 1 as [sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp]" +
                        " + 1000000 as sync_row_timestamp,\r\n[side].[local_update_peer_timestamp] + 100000" +
                        "0 as sync_update_peer_timestamp,\r\ncase when ([side].[local_update_peer_key] > @s" +
                        "ync_scope_restore_count) then @sync_scope_restore_count else [side].[local_update" +
                        "_peer_key] end + 1000000 as sync_update_peer_key,\r\n[side].[local_create_peer_times" +
                        "tamp] as sync_create_peer_timestamp,\r\ncase when ([side].[local_create_peer_key] >" +
                        " @sync_scope_restore_count) then @sync_scope_restore_count else [side].[local_crea" +
                        "te_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("] [base]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [parent] ON [base].[Ref] = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] T ON T.Id = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("]\r\nWHERE T.ScopeId = @sync_scope_local_id AND T.IsNew > 0 AND \r\n([side].[update_sc" +
                        "ope_local_id] IS NULL OR [side].[update_scope_local_id] <> @sync_scope_local_id OR" +
                        " ([side].[update_scope_local_id] = @sync_scope_local_id AND [side].[scope_update_p" +
                        "eer_key] <> @sync_update_peer_key))\r\nAND ([side].[update_scope_local_id] <> @sync" +
                        "_scope_local_id OR [side].[update_scope_local_id] IS NULL)\r\n*/\r\n");
 } 
        		this.Write("\r\n");
 if (y.SyncFilterPatched != "" && y.SyncFilterIsComplicated && e.SyncFilterIsComplicated){ 
        		this.Write("UNION\r\n\r\nSELECT\r\n");
foreach(Field x in y.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("T.IsNew - 1 as [sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp]" +
                        " + 1000000 as sync_row_timestamp,\r\n[side].[local_update_peer_timestamp] + 100000" +
                        "0 as sync_update_peer_timestamp,\r\ncase when ([side].[local_update_peer_key] > @s" +
                        "ync_scope_restore_count) then @sync_scope_restore_count else [side].[local_update" +
                        "_peer_key] end + 1000000 as sync_update_peer_key,\r\n[side].[local_create_peer_times" +
                        "tamp] as sync_create_peer_timestamp,\r\ncase when ([side].[local_create_peer_key] >" +
                        " @sync_scope_restore_count) then @sync_scope_restore_count else [side].[local_crea" +
                        "te_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("] [base]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [parent] ON [base].[Ref] = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] T ON T.Id = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_filterids] T2 ON T2.Id = [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("]\r\nWHERE T2.ScopeId = @sync_scope_local_id AND T.IsNew > 0 AND\r\n");
 if(e.SyncFilterIsComplicated){ 
        		this.Write("T.ScopeId = @sync_scope_local_id AND\r\n"); 
} 
        		this.Write(" ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local_id] <" +
                        "> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_local_id " +
                        "AND [side].[scope_update_peer_key] <> @sync_update_peer_key))\r\nAND ([side].[updat" +
                        "e_scope_local_id] <> @sync_scope_local_id OR [side].[update_scope_local_id] IS NUL" +
                        "L)\r\n\r\nUNION\r\n\r\nSELECT\r\n");
foreach(Field x in y.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("T2.IsNew - 1 as [sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp]" +
                        " + 1000000 as sync_row_timestamp,\r\n[side].[local_update_peer_timestamp] + 100000" +
                        "0 as sync_update_peer_timestamp,\r\ncase when ([side].[local_update_peer_key] > @s" +
                        "ync_scope_restore_count) then @sync_scope_restore_count else [side].[local_update" +
                        "_peer_key] end + 1000000 as sync_update_peer_key,\r\n[side].[local_create_peer_times" +
                        "tamp] as sync_create_peer_timestamp,\r\ncase when ([side].[local_create_peer_key] >" +
                        " @sync_scope_restore_count) then @sync_scope_restore_count else [side].[local_crea" +
                        "te_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("] [base]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [parent] ON [base].[Ref] = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] T ON T.Id = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_filterids] T2 ON T2.Id = [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("]\r\nWHERE T2.ScopeId = @sync_scope_local_id AND T2.IsNew > 0 AND\r\n");
 if(e.SyncFilterIsComplicated){ 
        		this.Write("T.ScopeId = @sync_scope_local_id AND\r\n"); 
} 
        		this.Write(" ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local_id] <" +
                        "> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_local_id " +
                        "AND [side].[scope_update_peer_key] <> @sync_update_peer_key))\r\nAND ([side].[updat" +
                        "e_scope_local_id] <> @sync_scope_local_id OR [side].[update_scope_local_id] IS NUL" +
                        "L)\r\n\r\n");
 } 
        		this.Write("\r\n");
 if (y.SyncFilterPatched != "" && y.SyncFilterIsComplicated && !e.SyncFilterIsComplicated){ 
        		this.Write("UNION\r\n\r\nSELECT\r\n");
foreach(Field x in y.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("T2.IsNew - 1 as [sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp]" +
                        " + 1000000 as sync_row_timestamp,\r\n[side].[local_update_peer_timestamp] + 100000" +
                        "0 as sync_update_peer_timestamp,\r\ncase when ([side].[local_update_peer_key] > @s" +
                        "ync_scope_restore_count) then @sync_scope_restore_count else [side].[local_update" +
                        "_peer_key] end + 1000000 as sync_update_peer_key,\r\n[side].[local_create_peer_times" +
                        "tamp] as sync_create_peer_timestamp,\r\ncase when ([side].[local_create_peer_key] >" +
                        " @sync_scope_restore_count) then @sync_scope_restore_count else [side].[local_crea" +
                        "te_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("] [base]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [parent] ON [base].[Ref] = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_filterids] T2 ON T2.Id = [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("]\r\nWHERE T2.ScopeId = @sync_scope_local_id AND T2.IsNew > 0 AND\r\n ([side].[upda" +
                        "te_scope_local_id] IS NULL OR [side].[update_scope_local_id] <> @sync_scope_local" +
                        "_id OR ([side].[update_scope_local_id] = @sync_scope_local_id AND [side].[scope_up" +
                        "date_peer_key] <> @sync_update_peer_key))\r\nAND ([side].[update_scope_local_id] <>" +
                        " @sync_scope_local_id OR [side].[update_scope_local_id] IS NULL)\r\n");
 } 
        		this.Write("\r\n");
 if (y.SyncFilterPatched != "" && !y.SyncFilterIsComplicated && e.SyncFilterIsComplicated){ 
        		this.Write("UNION\r\n\r\nSELECT\r\n");
foreach(Field x in y.Fields){if(x.Name.Equals(e.KeyField)){ 
        		this.Write("[side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}if(!x.Name.Equals(e.KeyField)){ 
        		this.Write("[base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(x.Name ));
        		this.Write("],");
}} 
        		this.Write("T.IsNew - 1 as [sync_row_is_tombstone],\r\n[side].[local_update_peer_timestamp]" +
                        " + 1000000 as sync_row_timestamp,\r\n[side].[local_update_peer_timestamp] + 100000" +
                        "0 as sync_update_peer_timestamp,\r\ncase when ([side].[local_update_peer_key] > @s" +
                        "ync_scope_restore_count) then @sync_scope_restore_count else [side].[local_update" +
                        "_peer_key] end + 1000000 as sync_update_peer_key,\r\n[side].[local_create_peer_times" +
                        "tamp] as sync_create_peer_timestamp,\r\ncase when ([side].[local_create_peer_key] >" +
                        " @sync_scope_restore_count) then @sync_scope_restore_count else [side].[local_crea" +
                        "te_peer_key] end as sync_create_peer_key\r\nFROM [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema ));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("] [base]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("] [parent] ON [base].[Ref] = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.KeyField ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_filterids] T ON T.Id = [parent].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.SyncFilterColumn ));
        		this.Write("]\r\nJOIN [");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Schema));
        		this.Write("].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(e.Name ));
        		this.Write("_");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.Name ));
        		this.Write("_tracking] [side] ON [base].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("] = [side].[");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.KeyField ));
        		this.Write("]\r\nWHERE T.ScopeId = @sync_scope_local_id AND T.IsNew > 0 AND (");
        		this.Write(this.ToStringHelper.ToStringWithCulture(y.SyncFilterSimple ));
        		this.Write(") AND\r\n ([side].[update_scope_local_id] IS NULL OR [side].[update_scope_local_id] " +
                        "<> @sync_scope_local_id OR ([side].[update_scope_local_id] = @sync_scope_local_id" +
                        " AND [side].[scope_update_peer_key] <> @sync_update_peer_key))\r\nAND ([side].[updat" +
                        "e_scope_local_id] <> @sync_scope_local_id OR [side].[update_scope_local_id] IS NUL" +
                        "L)\r\n");
 } 
        		this.Write("\r\n\r\nGO\r\n");
} 
        		this.Write("\r\n");
}
            return this.GenerationEnvironment.ToString();
        }
   }
}
