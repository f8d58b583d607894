/*
 * Checks the audit settings and table collection types with xUnit facts. Two facts fill objects,
 * write them to XML with XmlSerializer, read them back and compare fields. One fact checks that
 * table lookups and removals match schema and table names in any letter case. One fact records the
 * names that the static SqlAuditENS.PropertyChanged event carries while settings and excluded
 * columns are edited. Every fact builds its own objects, and the event listener is removed
 * afterwards, so the facts can run in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SqlAudit;
using Xunit;

namespace SqlAudit.Tests
{
    public class SettingsAndCollectionTests
    {
        /// <summary>
        /// One serializer writes the value to an in-memory string and reads that same text back, so
        /// the returned object graph is rebuilt from XML alone.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void TableInfoCollectionRoundTripsThroughXml()
        {
            TableInfo table = new TableInfo("dbo", "Orders");
            // The short casts make those values box as Int16 rather than Int32. Of these row
            // values, the assertions read back only ColumnName, ColumnSize and IsKey.
            table.TableSchema.Rows.Add("OrderId", 0, 4, (short)10, (short)0, "int", true, false, true, false);
            table.TableSchema.Rows.Add("Note", 1, 50, (short)255, (short)255, "nvarchar", false, true, false, false);
            table.Indexes.Add("PK_Orders", new AuditIndex("PK_Orders", true, "OrderId"));
            // IndexGeneration is set after the constructor, so the round trip must keep it as its
            // own field.
            table.Indexes["PK_Orders"].IndexGeneration = IndexGenerateAction.CreateIndex;
            table.ExcludedColumns.Add("Note");
            table.CustomAuditColumns.Add(new CustomAuditColumn("[Reason]", CustomColumnDataType.NVarChar, 100, string.Empty, "N'none'"));
            table.Excluded = true;
            TableInfoCollection tables = new TableInfoCollection();
            // The collection key is passed separately from the schema and name already given to
            // the TableInfo.
            tables.Add(new SchemaTablePair("dbo", "Orders"), table);

            TableInfoCollection read = RoundTrip(tables);

            TableInfo back = read[new SchemaTablePair("dbo", "Orders")];
            Assert.Single(read);
            Assert.True(back.Excluded);
            Assert.Equal(2, back.TableSchema.Rows.Count);
            Assert.Equal("Note", back.TableSchema.Rows[1]["ColumnName"]);
            // Expected and actual meet as object here, so boxed Int32 50 equals only another boxed
            // Int32 50. The column must therefore still hold an int after reading back, not a long
            // or a string.
            Assert.Equal(50, back.TableSchema.Rows[1]["ColumnSize"]);
            Assert.Equal(true, back.TableSchema.Rows[0]["IsKey"]);
            AuditIndex index = back.Indexes["PK_Orders"];
            Assert.True(index.IsPrimaryKey);
            Assert.Equal(IndexGenerateAction.CreateIndex, index.IndexGeneration);
            Assert.Equal(new List<string> { "OrderId" }, index.Columns);
            // ExcludedColumns is enumerated through Cast<string>, so it is compared as a plain
            // sequence of names.
            Assert.Equal(new[] { "Note" }, back.ExcludedColumns.Cast<string>());
            CustomAuditColumn column = Assert.Single(back.CustomAuditColumns);
            Assert.Equal("[Reason]", column.ColumnName);
            Assert.Equal(CustomColumnDataType.NVarChar, column.DataType);
            Assert.Equal(100, column.ColumnSize);
            Assert.Equal("N'none'", column.DefaultExpression);
        }

        [Fact]
        public void SettingsRoundTripThroughXml()
        {
            SqlAuditSettings settings = new SqlAuditSettings();
            settings.ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=Shop";
            // Two flags are combined here, so reading back must keep both bits and not only one.
            settings.AuditColumns = AuditColumns.UserName | AuditColumns.AuditDateTime;
            settings.TriggersActions = TriggerActions.Update;
            settings.AuditTablesSuffix = "_Log";
            settings.ScriptAction = ScriptAction.DropTriggersOnly;
            settings.IndexesAction = IndexesAction.NoIndexes;
            settings.PostAuditCreateScript = "PRINT 'done'";
            settings.FireUpdateTriggerForDifferentValuesOnly = false;
            settings.AuditUpdatedColumnsOnly = true;

            SqlAuditSettings back = RoundTrip(settings);

            Assert.Equal(settings.ConnectionString, back.ConnectionString);
            Assert.Equal(settings.AuditColumns, back.AuditColumns);
            Assert.Equal(TriggerActions.Update, back.TriggersActions);
            Assert.Equal("_Log", back.AuditTablesSuffix);
            Assert.Equal(ScriptAction.DropTriggersOnly, back.ScriptAction);
            Assert.Equal(IndexesAction.NoIndexes, back.IndexesAction);
            Assert.Equal("PRINT 'done'", back.PostAuditCreateScript);
            Assert.False(back.FireUpdateTriggerForDifferentValuesOnly);
            Assert.True(back.AuditUpdatedColumnsOnly);
        }

        [Fact]
        public void TableInfoCollectionFindsAndRemovesIgnoringCase()
        {
            TableInfoCollection tables = new TableInfoCollection();
            TableInfo orders = new TableInfo("dbo", "Orders");
            tables.Add(new SchemaTablePair("dbo", "Orders"), orders);
            tables.Add(new SchemaTablePair("sales", "Orders"), new TableInfo("sales", "Orders"));

            // Assert.Same shows the lookup returns the stored instance even though the key is
            // spelled in a different case. The "sales" entry stays a separate key despite having
            // the same table name.
            Assert.Same(orders, tables[new SchemaTablePair("DBO", "orders")]);
            Assert.True(tables.ContainsKey(new SchemaTablePair("Sales", "ORDERS")));
            // A key that is not present makes the indexer return null instead of throwing.
            Assert.Null(tables[new SchemaTablePair("dbo", "Missing")]);

            tables.Remove(new SchemaTablePair("DBO", "ORDERS"));
            Assert.False(tables.ContainsValue(orders));
            Assert.Single(tables);

            // After the first removal the key is gone, so a second Remove throws. The message
            // names the table as bracketed schema and table.
            ArgumentException ex = Assert.Throws<ArgumentException>(() => tables.Remove(new SchemaTablePair("dbo", "Orders")));
            Assert.Contains("[dbo].[Orders]", ex.Message);
        }

        /// <summary>The names SqlAuditENS.PropertyChanged tells a listener of while the action runs.</summary>
        internal static List<string> NoticesDuring(Action action)
        {
            List<string> heard = new List<string>();
            PropertyChangedSignal listener = (sender, name) => heard.Add(name);
            SqlAuditENS.PropertyChanged += listener;
            try
            {
                action();
            }
            finally
            {
                // The event is static, so removing the listener in finally keeps it from hearing
                // later code, even when the action throws.
                SqlAuditENS.PropertyChanged -= listener;
            }
            return heard;
        }

        [Fact]
        public void PropertyChangedTellsOfSettingsAndExcludedColumnEdits()
        {
            List<string> heard = NoticesDuring(() =>
            {
                // The new objects are never stored, because the notice comes through the static
                // event and not through any instance.
                new SqlAuditSettings().AuditTablesSuffix = "_Log";
                new ExcludedColumnCollection().Add("Note");
            });

            // Contains lets other notices appear alongside the expected names. The name checked is
            // "AuditTableSuffix", exactly as the event reports it.
            Assert.Contains("AuditTableSuffix", heard);
            Assert.Contains("ExcludedColumn", heard);
        }
    }
}
