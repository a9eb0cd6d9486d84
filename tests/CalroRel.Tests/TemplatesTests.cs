/*
 * Runs four code-generation templates on one small Config and checks the T-SQL they produce. The
 * four templates are DatabaseAdmin, SyncPatch, SyncPatch2 and CRUD. Every test goes the same way:
 * NewConfig builds the model, the test may change it, Generate calls the template's TransformText,
 * and ParseProcedures parses the script. The parse fails the test on any syntax error or
 * undeclared variable, then returns each procedure's text keyed by "[Schema].[Name]". Assertions
 * then look for procedure names or exact SQL fragments in that text, so a change in the templates'
 * spacing or line breaks can break these tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroRel.CodeGeneration;
using CalroRel.CodeGeneration.Templates.Database;
using CalroRel.CodeGeneration.Templates.Database2;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace CalroRel.Tests
{
    public class TemplatesTests
    {
        /// <summary>
        /// simpleType defaults to true. The config passes false only for the fields that hold a
        /// reference to another row.
        /// </summary>
        static Field NewField(string name, string sqlType, bool simpleType = true)
        {
            return new Field { Name = name, SqlTypeShort = sqlType, SimpleType = simpleType };
        }

        static Parameter NewParameter(string name, string sqlType)
        {
            return new Parameter { Name = name, SqlTypeShort = sqlType };
        }

        // Catalog.Client: no filter, an NTEXT field. Document.Order: a simple filter with a parameter,
        // a reference field and the section Goods whose rows are identified by Sku.
        static Config NewConfig()
        {
            var config = new Config();
            config.ConfigVersion.Name = "Shop";
            config.ConfigVersion.Version = "2.1.0";
            config.ConfigVersion.VersionMasked = "2.1.%";

            // KeyField names the first field. The generated procedures look up rows by this
            // column.
            var client = new Entity { Schema = "Catalog", Name = "Client", KeyField = "Id" };
            client.Fields.Add(NewField("Id", "UNIQUEIDENTIFIER"));
            client.Fields.Add(NewField("Description", "VARCHAR(100)"));
            client.Fields.Add(NewField("Note", "NTEXT"));
            config.Entities.Add(client);

            // OfficeDepended is set only on Order, so
            // CrudGetChangesPicksRowsByOfficeWhenOfficeDepended can compare Order with Client.
            var order = new Entity { Schema = "Document", Name = "Order", KeyField = "Id", OfficeDepended = true };
            order.Fields.Add(NewField("Id", "UNIQUEIDENTIFIER"));
            order.Fields.Add(NewField("Number", "VARCHAR(20)"));
            order.Fields.Add(NewField("Client", "UNIQUEIDENTIFIER", false));
            // The filter uses the alias [base] and the parameter @ClientId. That parameter is
            // declared through SyncFilterParameters, so the variable check in ParseProcedures
            // passes.
            order.SyncFilter = "[base].[Client] = @ClientId";
            order.SyncFilterParameters.Add(NewParameter("ClientId", "UNIQUEIDENTIFIER"));
            config.Entities.Add(order);

            var goods = new TabularSection { Name = "Goods", KeyField = "Id" };
            goods.Fields.Add(NewField("Id", "UNIQUEIDENTIFIER"));
            goods.Fields.Add(NewField("Ref", "UNIQUEIDENTIFIER", false));
            goods.Fields.Add(NewField("LineNumber", "INT"));
            goods.Fields.Add(NewField("Sku", "VARCHAR(50)"));
            goods.Fields.Add(NewField("Comment", "NTEXT"));
            goods.Fields.Add(NewField("Amount", "DECIMAL(10,2)"));
            // Fields[3] is Sku, which becomes the one column that identifies a Goods row within
            // its order.
            goods.TabularSectionKeys.Add(goods.Fields[3]);
            // The section's filter refers to the owning order through [parent] and shares the
            // ClientId parameter with the entity filter.
            goods.SyncFilterPatched = "[parent].[Client] = @ClientId";
            goods.SyncFilterParameters.Add(NewParameter("ClientId", "UNIQUEIDENTIFIER"));
            order.TabularSections.Add(goods);
            return config;
        }

        /// <summary>
        /// An unknown template name throws, so a misspelt InlineData value fails the test instead
        /// of silently checking nothing.
        /// </summary>
        static string Generate(string template, Config config)
        {
            switch (template)
            {
                case "DatabaseAdmin": return new DatabaseAdmin(config).TransformText();
                case "SyncPatch": return new SyncPatch(config).TransformText();
                case "SyncPatch2": return new SyncPatch2(config).TransformText();
                case "CRUD": return new CRUD(config).TransformText();
            }
            throw new ArgumentException(template);
        }

        class Variables : TSqlFragmentVisitor
        {
            public readonly HashSet<string> Declared = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly HashSet<string> Used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public override void Visit(DeclareVariableElement node) { Declared.Add(node.VariableName.Value); }
            public override void Visit(DeclareTableVariableBody node) { Declared.Add(node.VariableName.Value); }
            public override void Visit(VariableReference node) { Used.Add(node.Name); }
        }

        /// <summary>
        /// Keys rebuild the bracketed "[Schema].[Name]" form from the identifier values. CREATE,
        /// ALTER and CREATE OR ALTER bodies all share this base type. A second body with the same
        /// name replaces the first.
        /// </summary>
        class Procedures : TSqlFragmentVisitor
        {
            public readonly Dictionary<string, ProcedureStatementBody> ByName = new Dictionary<string, ProcedureStatementBody>();

            public override void Visit(ProcedureStatementBody node)
            {
                SchemaObjectName name = node.ProcedureReference.Name;
                ByName["[" + name.SchemaIdentifier.Value + "].[" + name.BaseIdentifier.Value + "]"] = node;
            }
        }

        // Parses the script as SQL Server does, checks that each procedure declares every variable
        // it uses, and returns the procedures by name with their text.
        static Dictionary<string, string> ParseProcedures(string script)
        {
            IList<ParseError> errors;
            // Passing true turns on quoted identifiers. Parse still returns a fragment when errors
            // occur, so the errors are checked on the next line and reported as "line: message"
            // for a readable failure.
            TSqlFragment fragment = new TSql160Parser(true).Parse(new StringReader(script), out errors);
            Assert.Empty(errors.Select(e => e.Line + ": " + e.Message));

            var procedures = new Procedures();
            fragment.Accept(procedures);
            var texts = new Dictionary<string, string>();
            foreach (var procedure in procedures.ByName)
            {
                var variables = new Variables();
                procedure.Value.Accept(variables);
                // Each variable used but never declared is reported as "procedure @name". One
                // assertion can therefore list every offender across the script.
                Assert.Empty(variables.Used.Except(variables.Declared).Select(v => procedure.Key + " " + v));
                // The text is rebuilt from the token slice between the procedure's first and last
                // token, inclusive. For tokens 10 to 14, Skip(10) and Take(5) are used. The slice
                // keeps the original whitespace and comments that the assertions match against.
                texts[procedure.Key] = string.Concat(fragment.ScriptTokenStream
                    .Skip(procedure.Value.FirstTokenIndex)
                    .Take(procedure.Value.LastTokenIndex - procedure.Value.FirstTokenIndex + 1)
                    .Select(t => t.Text));
            }
            return texts;
        }

        /// <summary>
        /// The names are separated by spaces, and only their presence is required, so a template
        /// may also write further procedures.
        /// </summary>
        [Theory]
        [InlineData("DatabaseAdmin", "[Catalog].[Client_adm_update] [Document].[Order_adm_update] [Document].[Order_Goods_adm_update] [Document].[Order_adm_getchanges]")]
        [InlineData("SyncPatch", "[Catalog].[Client_selectchanges] [Document].[Order_selectchanges] [Document].[Order_Goods_selectchanges]")]
        [InlineData("SyncPatch2", "[Catalog].[Client_selectchanges] [Document].[Order_selectchanges] [Document].[Order_Goods_selectchanges]")]
        [InlineData("CRUD", "[Catalog].[Client_adm_update] [Document].[Order_adm_update] [Document].[Order_Goods_adm_update] [Document].[Order_adm_getchanges]")]
        public void TemplateWritesValidScriptWithProceduresOfEachEntityAndSection(string template, string procedures)
        {
            Dictionary<string, string> written = ParseProcedures(Generate(template, NewConfig()));

            // Except leaves only the expected names that were not written, which keeps the failure
            // message short.
            Assert.Empty(procedures.Split(' ').Except(written.Keys));
        }
    

        /// <summary>
        /// Each case changes the model before generation. "none" clears both filters. "complicated"
        /// turns on column-based filtering for the entity or for the section. "section simple,
        /// entity complicated" matches the entity branch only.
        /// </summary>
        [Theory]
        [InlineData("none", "[Document].[Order_selectchanges]", "AND (1=1 \r\n)")]
        [InlineData("entity simple", "[Document].[Order_selectchanges]", "AND ([base].[Client] = @ClientId)")]
        [InlineData("entity complicated", "[Document].[Order_selectchanges]", "JOIN [Document].[Order_filterids] T ON T.Id = [base].[Client]")]
        [InlineData("section simple", "[Document].[Order_Goods_selectchanges]", "AND (([parent].[Client] = @ClientId) OR")]
        [InlineData("section complicated", "[Document].[Order_Goods_selectchanges]", "JOIN [Document].[Order_Goods_filterids] T2 ON T2.Id = [base].[Sku]")]
        [InlineData("section simple, entity complicated", "[Document].[Order_Goods_selectchanges]", "T.IsNew > 0 AND ([base].[Amount] > 0)")]
        public void SyncPatch2WritesEachFilterCase(string filters, string procedure, string expected)
        {
            Config config = NewConfig();
            Entity order = config.Entities[1];
            TabularSection goods = order.TabularSections[0];
            if (filters == "none")
            {
                order.SyncFilter = "";
                order.SyncFilterParameters.Clear();
                goods.SyncFilterPatched = "";
                goods.SyncFilterParameters.Clear();
            }
            if (filters.Contains("entity complicated"))
            {
                order.SyncFilterIsComplicated = true;
                order.SyncFilterColumn = "Client";
            }
            if (filters == "section complicated")
            {
                goods.SyncFilter = "[base].[Sku] LIKE 'A%'";
                goods.SyncFilterIsComplicated = true;
                goods.SyncFilterColumn = "Sku";
            }
            // SyncFilterSimple is set in every case, but only the last expected fragment checks
            // it, joined with T.IsNew.
            goods.SyncFilterSimple = "[base].[Amount] > 0";

            string text = ParseProcedures(Generate("SyncPatch2", config))[procedure];

            Assert.Contains(expected, text);
            // The _filterids helper must appear exactly when a complicated filter is in play. Both
            // "section complicated" and "section simple, entity complicated" contain that word,
            // while the three other cases do not.
            Assert.Equal(filters.Contains("complicated"), text.Contains("_filterids"));
        }

        [Fact]
        public void CrudGetChangesPicksRowsByOfficeWhenOfficeDepended()
        {
            Dictionary<string, string> written = ParseProcedures(Generate("CRUD", NewConfig()));

            // Order is OfficeDepended, so its rows are taken from the same office when a device
            // scope is set. Client is not, so it gets the opposite condition.
            Assert.Contains("(E.[_OfficeId] = @OfficeId AND NOT E.[_DeviceScopeId] IS NULL)", written["[Document].[Order_adm_getchanges]"]);
            Assert.Contains("(E.[_OfficeId] <> @OfficeId OR NOT E.[_DeviceScopeId] IS NULL)", written["[Catalog].[Client_adm_getchanges]"]);
        }

        [Fact]
        public void DatabaseAdminWritesKeyedSectionProceduresOnlyForSectionsWithKeys()
        {
            Config config = NewConfig();
            // Without section keys, a Goods row cannot be found again, so only the insert
            // procedure is expected.
            config.Entities[1].TabularSections[0].TabularSectionKeys.Clear();

            Dictionary<string, string> written = ParseProcedures(Generate("DatabaseAdmin", config));

            Assert.Contains("[Document].[Order_Goods_adm_insert]", written.Keys);
            Assert.DoesNotContain("[Document].[Order_Goods_adm_update]", written.Keys);
            Assert.DoesNotContain("[Document].[Order_Goods_adm_delete]", written.Keys);
        }

        [Theory]
        [InlineData("DatabaseAdmin")]
        [InlineData("CRUD")]
        public void UpdateSeesChangesToAndFromNullAndOfNtextFields(string template)
        {
            Dictionary<string, string> written = ParseProcedures(Generate(template, NewConfig()));

            // SQL Server cannot compare NTEXT with <>, so both sides are cast to NVARCHAR(MAX).
            Assert.Contains("CAST([Note] AS NVARCHAR(MAX)) <> CAST(@Note AS NVARCHAR(MAX))", written["[Catalog].[Client_adm_update]"]);
            string goods = written["[Document].[Order_Goods_adm_update]"];
            // <> is UNKNOWN when either side is NULL, so the two IS NULL arms catch changes to or
            // from NULL. With [Amount] NULL and @Amount 5, the first arm is unknown and the second
            // is true.
            Assert.Contains("[Amount] <> @Amount OR ([Amount] IS NULL AND NOT @Amount IS NULL) OR (NOT [Amount] IS NULL AND @Amount IS NULL)", goods);
            Assert.Contains("CAST([Comment] AS NVARCHAR(MAX)) <> CAST(@Comment AS NVARCHAR(MAX))", goods);
            // The batch procedure applies the same NULL-aware comparison between the target rows T
            // and the incoming rows D.
            Assert.Contains("T.[Amount] <> D.[Amount] OR (T.[Amount] IS NULL AND NOT D.[Amount] IS NULL) OR (NOT T.[Amount] IS NULL AND D.[Amount] IS NULL)",
                written["[Document].[Order_Goods_adm_update_batch_all]"]);
        }

        [Theory]
        [InlineData("DatabaseAdmin")]
        [InlineData("CRUD")]
        public void UpdateAndDeleteFindSectionRowWhoseKeyIsNull(string template)
        {
            Dictionary<string, string> written = ParseProcedures(Generate(template, NewConfig()));

            // = never matches NULL, so the second arm finds the row whose Sku is NULL when @Sku is
            // NULL too.
            string key = "([Sku] = @Sku OR ([Sku] IS NULL AND @Sku IS NULL))";
            // String.Split is ordinal and case-sensitive. The lowercase "update" in the procedure
            // name therefore does not split the text. parts[0] runs up to the first UPDATE
            // keyword, and parts[1] holds that statement.
            string[] parts = written["[Document].[Order_Goods_adm_update]"].Split(new[] { "UPDATE" }, StringSplitOptions.None);
            Assert.Contains(key, parts[0]);
            Assert.Contains(key, parts[1]);
            Assert.Contains(key, written["[Document].[Order_Goods_adm_delete]"]);
        }

        [Theory]
        [InlineData("SyncPatch", "AS\r\nSELECT")]
        [InlineData("SyncPatch2", "\r\nELSE\r\n")]
        public void SelectChangesTakesDeletedSectionRowKeyFromTracking(string template, string incremental)
        {
            Config config = NewConfig();
            TabularSection goods = config.Entities[1].TabularSections[0];
            // The key is renamed to LineId in both KeyField and the first field. A select that
            // still reads an Id column would then fail the StartsWith check.
            goods.KeyField = goods.Fields[0].Name = "LineId";

            string text = ParseProcedures(Generate(template, config))["[Document].[Order_Goods_selectchanges]"];

            // The search starts at the marker for each template's incremental branch. The first
            // SELECT after it must take the key from [side], the alias for the tracking rows.
            string select = text.Substring(text.IndexOf("SELECT", text.IndexOf(incremental)));
            Assert.StartsWith("SELECT\r\n[side].[LineId],", select);
        }
    }
}
