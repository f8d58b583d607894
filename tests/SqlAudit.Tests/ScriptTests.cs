using System;
using System.Collections.Generic;
using System.Linq;
using SqlAudit;
using SqlServerStandIn;
using Xunit;

// SqlAuditENS holds signals off globally while a script is generated, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SqlAudit.Tests
{
    public sealed class StandInFixture : IDisposable
    {
        public readonly StandInServer Server = new StandInServer();

        public StandInFixture()
        {
            this.Server.Start(0);
        }

        public void Dispose()
        {
            this.Server.Stop();
        }
    }

    public class ScriptTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture standIn;

        public ScriptTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        private SqlAuditSettings Settings(ScriptAction action)
        {
            SqlAuditSettings settings = new SqlAuditSettings("Data Source=127.0.0.1," + this.standIn.Server.Port + ";Initial Catalog=Shop");
            settings.ScriptAction = action;
            settings.PreAuditCreateScript = "-- pre create";
            settings.PostAuditCreateScript = "-- post create";
            settings.PreAuditDropScript = "-- pre drop";
            settings.PostAuditDropScript = "-- post drop";
            return settings;
        }

        private static TableInfoCollection Tables(params CustomAuditColumn[] customColumns)
        {
            TableInfo orders = new TableInfo("dbo", "Orders");
            orders.TableSchema.Rows.Add("OrderId", 0, 4, 10, 255, "int", true, false, true, false);
            orders.TableSchema.Rows.Add("Notes", 1, 1073741823, 255, 255, "ntext", false, true, false, false);
            orders.TableSchema.Rows.Add("Total", 2, 17, 18, 2, "decimal", false, true, false, false);
            orders.TableSchema.Rows.Add("Secret", 3, 20, 255, 255, "varchar", false, true, false, false);
            orders.TableSchema.Rows.Add("Doubled", 4, 4, 10, 255, "int", false, true, false, true);
            orders.Indexes.Add("PK_Orders", new AuditIndex("PK_Orders", true, "OrderId"));
            orders.Indexes.Add("IX_Total", new AuditIndex("IX_Total", false, "Total"));
            orders.ExcludedColumns.Add("Secret");
            orders.CustomAuditColumns.AddRange(customColumns);
            TableInfo skipped = new TableInfo("dbo", "Skipped");
            skipped.TableSchema.Rows.Add("Id", 0, 4, 10, 255, "int", true, false, false, false);
            skipped.Excluded = true;
            TableInfo audit = new TableInfo("dbo", "Orders_Audit");
            audit.TableSchema.Rows.Add("Id", 0, 4, 10, 255, "int", true, false, false, false);

            TableInfoCollection tables = new TableInfoCollection();
            foreach (TableInfo table in new[] { orders, skipped, audit })
                tables.Add(new SchemaTablePair(table.SchemaName, table.TableName), table);
            return tables;
        }

        private static string Between(string text, string start, string end)
        {
            int from = text.IndexOf(start);
            Assert.True(from >= 0, start);
            return text.Substring(from, text.IndexOf(end, from) - from);
        }

        [Fact]
        public void CreateAllWritesTransactionsAuditTableViewAndTrigger()
        {
            SqlAuditSettings settings = Settings(ScriptAction.CreateAllAuditTablesTriggersAndViews);
            settings.AuditColumns = AuditColumns.UserName | AuditColumns.AuditDateTime;
            settings.TriggersActions = TriggerActions.Insert | TriggerActions.Delete;
            settings.TablesFileGroupName = "PRIMARY";
            TableInfoCollection tables = Tables(
                new CustomAuditColumn("[Reason]", CustomColumnDataType.NVarChar, 100, string.Empty, "N'none'"),
                new CustomAuditColumn("[Stamp]", CustomColumnDataType.Binary, 16, "CAST(1 AS binary(16))"));

            string script = null;
            Assert.Empty(SettingsAndCollectionTests.NoticesDuring(() => script = new SqlAuditGenerator(settings).GenerateDDLScriptForAuditTables(tables)));
            string transactions = Between(script, "CREATE TABLE [dbo].[Transactions_Audit]", "GO");
            Assert.Contains("[Audit_UserName] nvarchar(256)", transactions);
            Assert.Contains("[Audit_AuditDateTime] DateTime", transactions);
            Assert.DoesNotContain("UserSID", transactions);
            string auditTable = Between(script, "CREATE TABLE [dbo].[Orders_Audit] (", "GO");
            Assert.Contains("[OrderId] int NULL,", auditTable);
            Assert.Contains("[Total] decimal(18,2) NULL", auditTable);
            Assert.Contains("[Reason] nvarchar (100) DEFAULT N'none' NULL", auditTable);
            Assert.Contains("[Stamp] binary (16) NULL", auditTable);
            Assert.DoesNotContain("[Notes]", auditTable);
            Assert.DoesNotContain("[Secret]", auditTable);
            Assert.DoesNotContain("[Doubled]", auditTable);
            Assert.EndsWith("\r\n) ON [PRIMARY]\r\n", auditTable);
            Assert.Contains("CREATE INDEX [PK_Orders_Audit] ON [dbo].[Orders_Audit] (OrderId)", script);
            Assert.DoesNotContain("[IX_Total_Audit]", script);
            Assert.Contains("CREATE VIEW [dbo].[Orders_Audit_View]", script);
            string trigger = Between(script, "CREATE TRIGGER [Orders_AuditTrigger]", "SET NOCOUNT OFF");
            Assert.Contains("ON [dbo].[Orders]\r\nFOR INSERT,DELETE\r\n", trigger);
            Assert.Contains("SELECT [OrderId],[Total],CAST(1 AS binary(16)) FROM inserted", trigger);
            Assert.DoesNotContain("Skipped", script);
            Assert.DoesNotContain("Orders_Audit_Audit", script);
            Assert.True(script.IndexOf("-- pre create") < script.IndexOf("[Transactions_Audit]"));
            Assert.True(script.IndexOf("-- post create") > script.IndexOf("CREATE TRIGGER"));
        }

        [Fact]
        public void IndexesFollowIndexesActionAndEachIndexGeneration()
        {
            SqlAuditSettings settings = Settings(ScriptAction.CreateAllAuditTablesTriggersAndViews);
            settings.IndexesAction = IndexesAction.SameIndexesAsSourceTable;
            TableInfoCollection tables = Tables();
            string all = new SqlAuditGenerator(settings).GenerateDDLScriptForAuditTables(tables);
            Assert.Contains("CREATE INDEX [IX_Total_Audit]", all);
            Assert.Contains("CREATE INDEX [PK_Orders_Audit]", all);

            settings.IndexesAction = IndexesAction.NoIndexes;
            tables[new SchemaTablePair("dbo", "Orders")].Indexes["IX_Total"].IndexGeneration = IndexGenerateAction.CreateIndex;
            tables[new SchemaTablePair("dbo", "Orders")].Indexes["PK_Orders"].IndexGeneration = IndexGenerateAction.SkipIndex;
            string chosen = new SqlAuditGenerator(settings).GenerateDDLScriptForAuditTables(tables);
            Assert.Contains("CREATE INDEX [IX_Total_Audit]", chosen);
            Assert.DoesNotContain("CREATE INDEX [PK_Orders_Audit]", chosen);
        }

        [Fact]
        public void CreateTriggersOnlyWritesTheTriggerAlone()
        {
            string script = new SqlAuditGenerator(Settings(ScriptAction.CreateTriggersOnly)).GenerateDDLScriptForAuditTables(Tables());

            Assert.Contains("CREATE TRIGGER [Orders_AuditTrigger]\r\nON [dbo].[Orders]\r\nFOR INSERT,UPDATE,DELETE", script);
            Assert.DoesNotContain("CREATE TABLE", script);
            Assert.DoesNotContain("CREATE VIEW", script);
            Assert.DoesNotContain("-- pre create", script);
        }

        [Fact]
        public void DropAllDropsViewTableAndTriggerThenTransactionsTable()
        {
            string script = new SqlAuditGenerator(Settings(ScriptAction.DropAllAuditTablesTriggersAndViews)).GenerateDDLScriptForAuditTables(Tables());

            int[] order =
            {
                script.IndexOf("-- pre drop"),
                script.IndexOf("DROP VIEW [dbo].[Orders_Audit_View]"),
                script.IndexOf("DROP TABLE [dbo].[Orders_Audit]"),
                script.IndexOf("DROP TRIGGER [Orders_AuditTrigger]"),
                script.IndexOf("DROP TABLE [dbo].[Transactions_Audit]"),
                script.IndexOf("-- post drop"),
            };
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(i => i), order);
            Assert.DoesNotContain("Skipped", script);
            Assert.DoesNotContain("CREATE", script);
        }

        [Fact]
        public void DropTriggersOnlyDropsTriggersAlone()
        {
            string script = new SqlAuditGenerator(Settings(ScriptAction.DropTriggersOnly)).GenerateDDLScriptForAuditTables(Tables());

            Assert.Contains("DROP TRIGGER [Orders_AuditTrigger]", script);
            Assert.DoesNotContain("DROP VIEW", script);
            Assert.DoesNotContain("DROP TABLE", script);
            Assert.DoesNotContain("-- pre drop", script);
        }

        [Fact]
        public void TableScriptGeneratedRewritesEachTableAndProgressEndsAtTotal()
        {
            SqlAuditGenerator generator = new SqlAuditGenerator(Settings(ScriptAction.DropTriggersOnly));
            List<string> progress = new List<string>();
            generator.ProgressChange += (value, maximum) => progress.Add(value + "/" + maximum);
            generator.TableScriptGenerated += delegate(TableInfo table, ref string generated)
            {
                generated = "-- rewritten " + table.TableName + "\r\n";
            };

            string script = generator.GenerateDDLScriptForAuditTables(Tables());

            Assert.Contains("-- rewritten Orders", script);
            Assert.Contains("-- rewritten Orders_Audit", script);
            Assert.DoesNotContain("DROP TRIGGER", script);
            Assert.Equal(new[] { "1/3", "2/3", "3/3", "3/3" }, progress);
        }

        [Fact]
        public void BadInputIsRefused()
        {
            TableInfoCollection tables = Tables(new CustomAuditColumn("[Reason]", CustomColumnDataType.Int, -1, string.Empty, string.Empty));
            SqlAuditGenerator generator = new SqlAuditGenerator(Settings(ScriptAction.CreateAllAuditTablesTriggersAndViews));
            ApplicationException neither = Assert.Throws<ApplicationException>(() => generator.GenerateDDLScriptForAuditTables(tables));
            Assert.Contains("[dbo].[Orders]", neither.Message);
            Assert.Contains("[Reason]", neither.Message);

            CustomAuditColumn both = new CustomAuditColumn("[Reason]", CustomColumnDataType.Int, "1");
            both.DefaultExpression = "2";
            ApplicationException twice = Assert.Throws<ApplicationException>(() => generator.GenerateDDLScriptForAuditTables(Tables(both)));
            Assert.Contains("[dbo].[Orders]", twice.Message);

            SqlAuditSettings settings = new SqlAuditSettings();
            Assert.Equal(new[] { "AuditTableSuffix" }, SettingsAndCollectionTests.NoticesDuring(() => settings.AuditTablesSuffix = "_Log"));
            Assert.ThrowsAny<ArgumentException>(() => settings.ConnectionString = "Data Source");
            Assert.Equal(string.Empty, settings.ConnectionString);
        }

        [Fact]
        public void UpdateBranchFollowsItsSettings()
        {
            SqlAuditSettings settings = Settings(ScriptAction.CreateTriggersOnly);
            string differentOnly = new SqlAuditGenerator(settings).GenerateDDLScriptForAuditTables(Tables());
            Assert.Contains("IF (@ORDERID=@ORDERID_OLD OR (@ORDERID IS NULL AND @ORDERID_OLD IS NULL)) AND (@TOTAL=@TOTAL_OLD OR (@TOTAL IS NULL AND @TOTAL_OLD IS NULL)) SET @AREDIFFERENT = 0", differentOnly);
            Assert.DoesNotContain("IF NOT(UPDATE(", differentOnly);

            settings.FireUpdateTriggerForDifferentValuesOnly = false;
            settings.AuditUpdatedColumnsOnly = true;
            string updatedOnly = new SqlAuditGenerator(settings).GenerateDDLScriptForAuditTables(Tables());
            Assert.DoesNotContain("@AREDIFFERENT", updatedOnly);
            Assert.Contains("IF NOT(UPDATE([Total])) SET @TOTAL=NULL", Between(updatedOnly, "-- update", "-- insert"));
        }
    }
}
