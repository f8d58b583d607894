using System;
using SqlAudit;

namespace SqlAuditExample
{
    /// <summary>
    /// Plays the library's caller: describes two tables and prints the audit script for them.
    /// Arguments: a connection string, and a ScriptAction name (default CreateAllAuditTablesTriggersAndViews).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            SqlAuditSettings settings = new SqlAuditSettings();
            settings.ConnectionString = args[0];
            settings.ScriptAction = args.Length > 1 ? (ScriptAction)Enum.Parse(typeof(ScriptAction), args[1]) : ScriptAction.CreateAllAuditTablesTriggersAndViews;

            // Schema rows as SqlDataReader.GetSchemaTable gives them: ColumnName, ColumnOrdinal, ColumnSize,
            // NumericPrecision, NumericScale, DataTypeName, IsKey, AllowDBNull, IsIdentity, IsExpression.
            TableInfo customers = new TableInfo("dbo", "Customers");
            customers.TableSchema.Rows.Add("CustomerId", 0, 4, 10, 255, "int", true, false, true, false);
            customers.TableSchema.Rows.Add("Name", 1, 100, 255, 255, "nvarchar", false, false, false, false);
            customers.TableSchema.Rows.Add("Notes", 2, 1073741823, 255, 255, "ntext", false, true, false, false);
            customers.Indexes.Add("PK_Customers", new AuditIndex("PK_Customers", true, "CustomerId"));

            TableInfo orders = new TableInfo("dbo", "Orders");
            orders.TableSchema.Rows.Add("OrderId", 0, 4, 10, 255, "int", true, false, true, false);
            orders.TableSchema.Rows.Add("CustomerId", 1, 4, 10, 255, "int", false, false, false, false);
            orders.TableSchema.Rows.Add("Total", 2, 17, 18, 2, "decimal", false, true, false, false);
            orders.TableSchema.Rows.Add("InternalCode", 3, 20, 255, 255, "varchar", false, true, false, false);
            orders.Indexes.Add("PK_Orders", new AuditIndex("PK_Orders", true, "OrderId"));
            orders.ExcludedColumns.Add("InternalCode");
            orders.CustomAuditColumns.Add(new CustomAuditColumn("[Reason]", CustomColumnDataType.NVarChar, 200, string.Empty, "N'unknown'"));

            TableInfoCollection tables = new TableInfoCollection();
            tables.Add(new SchemaTablePair(customers.SchemaName, customers.TableName), customers);
            tables.Add(new SchemaTablePair(orders.SchemaName, orders.TableName), orders);

            Console.Write(new SqlAuditGenerator(settings).GenerateDDLScriptForAuditTables(tables));
        }
    }
}
