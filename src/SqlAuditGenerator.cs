/*
 * Builds one T-SQL script that creates or drops audit tables, audit triggers and audit views for a
 * set of tables, driven entirely by the current SqlAuditSettings. GenerateDDLScriptForAuditTables
 * is the entry point: it writes the script header, USE statement and optional pre/post scripts,
 * and for the create-all action also the shared transactions audit table. It then calls
 * generateDDLScriptForAuditTable for each table that is not excluded. For create actions that
 * method derives an audit TableInfo with buildAuditTable, then emits table DDL with
 * generateDDLScript and the trigger with buildTriggersForAudit; for drop actions it emits DROP
 * statements. SqlAuditENS.emitSignal is cleared for the whole run and restored in a finally block,
 * while the two events let callers rewrite each table's script and follow progress.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
		
namespace SqlAudit
{
	/// <summary>
	/// Stateless apart from the settings reference, so one instance can generate several scripts as
	/// long as AuditSettings is set before each call.
	/// </summary>
	public class SqlAuditGenerator
	{
		/// <summary>
		/// The script is passed by ref, so a handler can replace it, and the replaced text is what
		/// gets appended to the final script.
		/// </summary>
		public delegate void TableScriptGeneratedHandler(TableInfo tableInfo, ref string generatedScript);
		/// <summary>
		/// Raised once per non-excluded table, after that table's script is built and before it is
		/// appended.
		/// </summary>
		public event TableScriptGeneratedHandler TableScriptGenerated;
		/// <summary>
		/// Raised with (current, total) before each table, including excluded ones, and once more
		/// with (total, total) at the end.
		/// </summary>
		public event ProgressChangeDelegate ProgressChange;

		/// <summary>
		/// Read on every generation call; every name, prefix, suffix, filegroup and option in the
		/// output comes from here.
		/// </summary>
		SqlAuditSettings auditSettings;

		public SqlAuditGenerator(SqlAuditSettings auditSettings)
		{
			this.auditSettings = auditSettings;
		}

		public SqlAuditSettings AuditSettings
		{
			get {return auditSettings;}
			set { auditSettings = value; }
		}

		/// <summary>
		/// Builds the Audit Table using the definition of the main table
		/// </summary>
		/// <param name="tableInfo"></param>
		/// <returns></returns>
		private TableInfo buildAuditTable(TableInfo tableInfo)
		{
			// The audit table keeps the source schema name and appends the audit suffix; for
			// example, with suffix "_AUDIT", Orders becomes Orders_AUDIT.
			TableInfo auditTableInfo = new TableInfo(tableInfo.SchemaName, string.Format("{0}{1}", tableInfo.TableName, auditSettings.AuditTablesSuffix));
			// DataTable.Copy copies both structure and rows, so the edits below change only the
			// audit schema and leave the source schema as it was.
			DataTable dtAudit = tableInfo.TableSchema.Copy();
			// The audit info reuses the source table's index collection instead of building a new
			// one; generateDDLScript later reads the indexes from here.
			auditTableInfo.Indexes = tableInfo.Indexes;
			auditTableInfo.TableSchema = dtAudit;
			
			// Excluded columns are copied into the audit info before they are removed, because
			// generateDDLScript later filters index columns against this list.
			foreach (string columnName in tableInfo.ExcludedColumns)
				auditTableInfo.ExcludedColumns.Add(columnName);

			// Excluded columns are removed from the copied schema only.
			auditTableInfo.RemoveColumns(auditTableInfo.ExcludedColumns);
						
			// Aggiungo la colonna DEFAULT (costante valore di default)
			auditTableInfo.TableSchema.Columns.Add("DEFAULT", typeof(string));
			// Aggiungo la colonna EXPRESSION (formula per la colonna)
			auditTableInfo.TableSchema.Columns.Add("EXPRESSION", typeof(string));
			// Aggiungo la colonna ISAUDITCOLUMN
			auditTableInfo.TableSchema.Columns.Add("ISAUDITCOLUMN", typeof(bool));

			// Custom columns are numbered after the existing rows; with 5 source rows they get
			// ordinals 5, 6, ..., and the later +20 shift moves them together with every other
			// row.
			int i = auditTableInfo.TableSchema.Rows.Count;
			// Add Custom Columns to the TableSchema
			foreach (CustomAuditColumn cac in tableInfo.CustomAuditColumns)
			{
				// Exactly one of DEFAULT and EXPRESSION must be set. Both checks compare with
				// string.Empty, so a null value does not count as empty here.
				if (cac.Expression == string.Empty && cac.DefaultExpression == string.Empty)
					throw new InvalidOperationException(string.Format("Custom Audit Column {0} must have a DEFAULT value or an EXPRESSION value.", SqlAuditUtilities.EnclosedName(cac.ColumnName)));
				if (cac.Expression != string.Empty &&  cac.DefaultExpression != string.Empty)
					throw new InvalidOperationException(string.Format("Custom Audit Column {0} cannot have DEFAULT value and EXPRESSION value at the same time.", SqlAuditUtilities.EnclosedName(cac.ColumnName)));

				// A copy is stored, so later changes to the caller's custom column objects do not
				// reach this audit info.
				auditTableInfo.CustomAuditColumns.Add(cac.Copy());

				// Each custom column becomes a schema row shaped like the source rows, so the
				// trigger and DDL builders can treat it like any other column.
				DataRow dr = auditTableInfo.TableSchema.NewRow();
				dr["ColumnName"] = cac.ColumnName;
				dr["ColumnSize"] = cac.ColumnSize; 
				// The lower-cased enum name has to match the type names tested later, such as
				// "decimal" or "nvarchar", for precision and size to be emitted.
				dr["DataTypeName"] = cac.DataType.ToString().ToLower();
				// A non-empty DEFAULT makes generateDDLScript emit a DEFAULT clause, and makes
				// buildTriggersForAudit leave the column out of the trigger INSERT so the database
				// default fills it.
				dr["DEFAULT"] = cac.DefaultExpression; 
				// A non-empty EXPRESSION is placed in the trigger's cursor SELECT in place of a
				// column name, so the audit row stores its value evaluated against inserted or
				// deleted.
				dr["EXPRESSION"] = cac.Expression; 
				dr["NumericPrecision"] = cac.NumericPrecision; 
				dr["NumericScale"] = cac.NumericScale; 
				// Set to false so the cleanup pass below keeps custom rows; that pass deletes
				// every row whose IsExpression is true.
				dr["IsExpression"] = false; 
				dr["ColumnOrdinal"] = i++; 
				dr["ISAUDITCOLUMN"] = false;
				auditTableInfo.TableSchema.Rows.Add(dr);
				// Accepting each row puts it in the Unchanged state, so a later Delete marks it
				// instead of removing it at once.
				auditTableInfo.TableSchema.AcceptChanges();
			}
			
			// if type of column is text, ntext, timestamp, image will be skipped
			foreach (DataColumn dc in dtAudit.Columns)
				dc.ReadOnly = false;

			// Added after the custom rows, so those rows hold DBNull here. It records which
			// columns were primary keys in the source, because IsKey is cleared below.
			dtAudit.Columns.Add("OldIsKey", typeof(bool));

			// Modifying Schema of TableSchema
			// 1. Primary Keys are no longer keys on the audit table
			// 2. Set AllowDBNull to true on the audit table
			// 3. Timestamp and expression columns are removed
			int columnOrdinal = 20;

			// Remove text, ntext and image columns

			List<DataRow> toRemove = new List<DataRow>();
			// First pass: demotes keys and collects text, ntext and image columns for removal.
			foreach (DataRow dr in dtAudit.Rows)
			{
				string dataTypeName = (string)dr["DataTypeName"];
				// IsKey can be DBNull, for example on custom rows, so it is tested before the
				// cast.
				if (dr["IsKey"] != DBNull.Value && (bool)dr["IsKey"] == true)
				{ 
					dr["IsKey"] = false;
					dr["OldIsKey"] = true;
				}

				if (dataTypeName == "text" || dataTypeName == "ntext" || dataTypeName == "image")
					toRemove.Add(dr);
			}
			// Rows are deleted only after the loop over Rows has finished.
			foreach (DataRow dr in toRemove)
				dr.Delete();

			// AcceptChanges removes the deleted rows; without it the next pass would read fields
			// of deleted rows, which DataRow does not allow.
			dtAudit.AcceptChanges();

			// Second pass: drops computed and timestamp columns and makes every remaining column
			// plain, nullable data.
			foreach (DataRow dr in dtAudit.Rows)
			{
				string dataTypeName = (string)dr["DataTypeName"];
				dr["ISAUDITCOLUMN"] = false;

				// The cast needs IsExpression to be non-null on every row; custom rows get false
				// when they are added.
				if ((bool)dr["IsExpression"] == false && dataTypeName != "timestamp")
				{
					if (dataTypeName != "text" && dataTypeName != "ntext" && dataTypeName != "image")
					{
						// Shifts every kept ordinal by the same amount, for example 3 to 23, so
						// the relative column order is unchanged when generateDDLScript sorts by
						// ColumnOrdinal.
						dr["ColumnOrdinal"] = (int)dr["ColumnOrdinal"]+columnOrdinal;
						// Audit columns must accept NULL, and must not be identity columns, so
						// that copied identity values can be inserted into the audit table.
						dr["AllowDBNull"] = true;
						dr["IsIdentity"] = false;
					}
				}
				else
					dr.Delete();
			}

			// Removes the rows deleted in the second pass, so the callers see only the audit
			// columns that remain.
			dtAudit.AcceptChanges();

			return auditTableInfo;
		}

		private string transformToParameter(string prefix, string name, bool toupper)
		{
			string resName = "";
			if (string.IsNullOrEmpty(name))
				return string.Empty;
			char[] chars = name.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				// Every character other than a letter, digit or underscore becomes "_", except
				// "[", which is dropped.
				if (!(char.IsLetterOrDigit(chars[i]) || (chars[i] == '_')))
				{
					if (chars[i] != '[')
						resName += "_";
				}
				else
					resName += chars[i].ToString();
			}

			if (toupper)
				resName = resName.ToUpper();

			// Makes the name part start with a letter by adding "_" in front of anything else,
			// such as a leading digit or underscore.
			if (!char.IsLetter(resName[0]))
				resName = "_" + resName;

			// The prefix goes in front only after that check, so the check looks at the column
			// name and not at "@".
			resName = prefix + resName;

			// Parametri non possono iniziare con un numero
			if (char.IsNumber(resName[0]))
				resName = "_" + resName;

			return resName;
		}

		/// <summary>
		/// Generates Triggers
		/// </summary>
		/// <param name="tableInfo"></param>
		/// <param name="auditTableInfo"></param>
		/// <returns></returns>
		private string buildTriggersForAudit(TableInfo tableInfo, TableInfo auditTableInfo)
		{
			StringBuilder sql = new StringBuilder();
			string schemaName = tableInfo.SchemaName;
			string tableName = tableInfo.TableName;
			string insertOrder = string.Empty;
			string insertValues = string.Empty;
			StringBuilder sqlInsertedFetch = new StringBuilder();
			StringBuilder sqlUpdatedFetch = new StringBuilder();
			StringBuilder sqlDeletedFetch = new StringBuilder();
			
			//remove primary key columns in the values
			List<DataRow> primaryRows = new List<DataRow>();
			foreach (DataRow dr in auditTableInfo.TableSchema.Rows)
			{
				if (dr["OldIsKey"] != DBNull.Value && (bool)dr["OldIsKey"] == true)
				{
					primaryRows.Add(dr);
				}
			}

			// Header
			sql = sql.AppendFormat("SET QUOTED_IDENTIFIER ON\r\n" +
								"GO\r\n" +
								"SET ANSI_NULLS ON\r\n" +
								"GO\r\n\r\n");
			// The trigger is named from the table name plus the trigger suffix, without the
			// schema; the drop branch of generateDDLScriptForAuditTable builds the same name.
			sql = sql.AppendFormat("CREATE TRIGGER {0}\r\n", SqlAuditUtilities.EnclosedName(string.Format("{0}{1}", tableName, auditSettings.AuditTriggersSuffix)));
			sql = sql.AppendFormat("ON {0}.{1}\r\n", SqlAuditUtilities.EnclosedName(schemaName), SqlAuditUtilities.EnclosedName(tableName));
			List<string> listTrigger = new List<string>();
			// Each enabled TriggerActions flag adds its event, so with Insert and Delete set the
			// clause reads "FOR INSERT,DELETE".
			if ((auditSettings.TriggersActions & TriggerActions.Insert) == TriggerActions.Insert)
				listTrigger.Add("INSERT");

			if ((auditSettings.TriggersActions & TriggerActions.Update) == TriggerActions.Update)
				listTrigger.Add("UPDATE");

			if ((auditSettings.TriggersActions & TriggerActions.Delete) == TriggerActions.Delete)
				listTrigger.Add("DELETE");

			sql = sql.AppendFormat("FOR {0}\r\n", string.Join(",", listTrigger.ToArray()));
			sql = sql.AppendFormat("AS\r\n");
			sql = sql.AppendFormat(
				@"/* ******************************************************************
   SQL Audit - by Alex Sample - http://sqlaudit.example
   Audit Trigger for {0}.{1} Table
   Creation Date: {2}
   ****************************************************************** */", 
				SqlAuditUtilities.EnclosedName(tableInfo.SchemaName),
				SqlAuditUtilities.EnclosedName(tableInfo.TableName),
				DateTime.Now.ToString());
			
			sql = sql.Append("\r\n");

			// Keeps the trigger's own INSERT statements from sending row-count messages back to
			// the statement that fired it.
			sql = sql.AppendFormat(@"SET NOCOUNT ON
");

			// INSERT TRIGGER
			List<string> columnNames = new List<string>();
			List<string> insertValuesCursor = new List<string>();
			List<string> columnTypesCursor = new List<string>();
			List<string> deleteValuesCursor = new List<string>();
			List<string> columnTypesDeleteCursor = new List<string>();
			List<string> updateValuesInserted = new List<string>();
			List<string> updateValuesDeleted = new List<string>();
			string updateIfColumnUpdated = @"-- Audit Updated Columns Only
                    ";
			List<string> ifParameterNotEqualToOldParameter = new List<string>();
			// Only columns without a DEFAULT are written by the trigger; custom default columns
			// are filled by the audit table's default.
			foreach (DataRow dr in auditTableInfo.TableSchema.Rows)
			{
				if ((bool)dr["ISAUDITCOLUMN"] == false)
				{
					if (dr["DEFAULT"] == DBNull.Value || (string)dr["DEFAULT"] == string.Empty)
					{
						string columnType = ((string)dr["DataTypeName"]);
						// These types cannot be held in local variables, so they are skipped here
						// as well as in buildAuditTable.
						if (columnType == "timestamp" || columnType == "text" || columnType == "ntext" || columnType == "image")
							continue;
						// For a column Price this adds its enclosed name, @PRICE, @PRICE_OLD, and
						// the test (@PRICE=@PRICE_OLD OR (@PRICE IS NULL AND @PRICE_OLD IS NULL)).
						columnNames.Add(SqlAuditUtilities.EnclosedName((string)dr["ColumnName"]));
						insertValuesCursor.Add(transformToParameter("@", (string)dr["ColumnName"], true));
						deleteValuesCursor.Add(transformToParameter("@", (string)dr["ColumnName"]+"_OLD", true));
						ifParameterNotEqualToOldParameter.Add(string.Format("({0}={1} OR ({0} IS NULL AND {1} IS NULL))",
							transformToParameter("@", (string)dr["ColumnName"], true),
							transformToParameter("@", (string)dr["ColumnName"]+"_OLD", true)));

						// The variable type repeats the column type with its size: decimal with
						// precision 18 and scale 2 becomes decimal(18,2).
						string columnTypeCursor = columnType;
						if (columnType == "decimal" || columnType == "numeric")
							columnTypeCursor += string.Format("({0},{1})", dr["NumericPrecision"], dr["NumericScale"]);

						// Sized types under 8000 get their size, for example varchar(50); any
						// ColumnSize of 8000 or more becomes (MAX).
						if (columnType == "binary" ||
							columnType == "char" ||
							columnType == "nchar" ||
							columnType == "nvarchar" || 
							columnType == "varbinary" || 
							columnType == "varchar")
						{
							// The cast needs ColumnSize to be stored as int.
							int columnSize = (int)dr["ColumnSize"];
							if (columnSize < 8000)
								columnTypeCursor += string.Format("({0})", dr["ColumnSize"]);
							else
								columnTypeCursor += "(MAX)";
						}

						// Adds the type at the same index as the variable it declares.
						columnTypesCursor.Add(columnTypeCursor);

						// Plain columns are selected by name and get a line that nulls their
						// variable when UPDATE() reports the column as untouched. Expression
						// columns are selected as their expression text and never get that line.
						if (dr["EXPRESSION"] == DBNull.Value || (dr["EXPRESSION"] != DBNull.Value && (string)dr["EXPRESSION"] == string.Empty))
						{
							updateIfColumnUpdated += string.Format(@"IF NOT(UPDATE({0})) SET {1}=NULL
                    ", SqlAuditUtilities.EnclosedName((string)dr["ColumnName"]), transformToParameter("@", (string)dr["ColumnName"], true));
							updateValuesInserted.Add(SqlAuditUtilities.EnclosedName((string)dr["ColumnName"]));
							updateValuesDeleted.Add(SqlAuditUtilities.EnclosedName((string)dr["ColumnName"]));
						}
						else
						{
							updateValuesInserted.Add((string)dr["EXPRESSION"]);
							updateValuesDeleted.Add((string)dr["EXPRESSION"]);
						}
					}
				}
			}

			// Produces "IF (@A=@A_OLD OR (@A IS NULL AND @A_OLD IS NULL)) AND ... SET @AREDIFFERENT = 0",
			// so an unchanged NULL column does not count as a difference. The SET ANSI_NULLS OFF
			// around it has no effect inside a trigger, which keeps the setting it was created with.
			string check = "IF "+string.Join(" AND ", ifParameterNotEqualToOldParameter.ToArray())+" SET @AREDIFFERENT = 0";

			List<string> ifDifferentColumns = new List<string>();
			if (primaryRows.Count > 0)
			{
				foreach (DataRow dr in primaryRows)
				{
					ifDifferentColumns.Add(string.Format("t1.{0} = t2.{0}", SqlAuditUtilities.EnclosedName((string)dr["ColumnName"])));
				}
			} 
			else
			{
				foreach (DataRow dr in tableInfo.TableSchema.Rows)
				{
					string columnType = ((string)dr["DataTypeName"]);
					if (columnType == "timestamp" || columnType == "text" || columnType == "ntext" || columnType == "image")
						continue;
					ifDifferentColumns.Add(string.Format("t1.{0} = t2.{0}", SqlAuditUtilities.EnclosedName((string)dr["ColumnName"])));
				}
			}
			string checkIfDifferent = string.Join(" AND ", ifDifferentColumns.ToArray());
				

			// Templates for one FETCH: the first fills the @COL variables and the second fills the
			// @COL_OLD variables. {0} takes the cursor name, and the variable names hold only
			// letters, digits, underscores and "@", so the later string.Format fills in only the
			// cursor name.
			string cursorInserted = "FETCH NEXT FROM {0} INTO " + string.Join(", ", insertValuesCursor.ToArray());
			string cursorDeleted = "FETCH NEXT FROM {0} INTO " + string.Join(", ", deleteValuesCursor.ToArray());

			// The audit column list and the variable list come from the same loop, so column n is
			// always inserted from variable n.
			insertOrder = string.Join(",", columnNames.ToArray());
			insertValues = string.Join(", ", insertValuesCursor.ToArray());

			// Insert branch, first half: a cursor over inserted selects each column or expression
			// into the variables and writes one audit detail row per row. The loop body is
			// finished by the second AppendFormat below, which adds the transaction row and the
			// next fetch.
			sqlInsertedFetch.AppendFormat(@"                DECLARE cur_inserted CURSOR LOCAL FAST_FORWARD FOR
                SELECT {2} FROM {3}

                OPEN cur_inserted
                {4}
                WHILE @@FETCH_STATUS = 0
                BEGIN
                    -- Data Details
                    INSERT INTO {0}
                    ({1})
                    VALUES
                    ({5})
",SqlAuditUtilities.EnclosedName(auditTableInfo.TableName), // 0
				insertOrder, // 1
				string.Join(",", updateValuesInserted.ToArray()), // 2
				"inserted",  // 3
				string.Format(cursorInserted, "cur_inserted"), // 4
				insertValues 
				);

			// Update Trigger: If we choose to update reference table only if data is different from previous, we have to add to the where statement the fact that we have to check if some date is different, and populate all columns in the audit table (not only the one that are changed)
			if (auditSettings.FireUpdateTriggerForDifferentValuesOnly)
			{
				// Update branch when only changed rows count: cursors over inserted and deleted
				// are fetched in step, pairing the n-th new row with the n-th old row. The {9}
				// test clears @AREDIFFERENT when every column equals its old value. @@FETCH_STATUS
				// here reflects the deleted fetch, which comes last. The optional {6} block that
				// nulls untouched columns runs after the comparison, so the comparison sees the
				// full values.
				sqlUpdatedFetch.AppendFormat(@"                DECLARE @AREDIFFERENT bit
                SET @AREDIFFERENT = 1
                DECLARE cur_updated CURSOR LOCAL FAST_FORWARD FOR
                SELECT {2} FROM {3}

                DECLARE cur_deleted CURSOR LOCAL FAST_FORWARD FOR
                SELECT {2} FROM {7}

                OPEN cur_updated
                OPEN cur_deleted
                {4}
                {8}
                WHILE @@FETCH_STATUS = 0
                BEGIN
                SET @AREDIFFERENT = 1
                SET ANSI_NULLS OFF
                {9}
                SET ANSI_NULLS ON
                IF @AREDIFFERENT = 1 
                BEGIN
                    -- Data Details
                    {6}
                    INSERT INTO {0}
                    ({1})
                    VALUES
                    ({5})
",SqlAuditUtilities.EnclosedName(auditTableInfo.TableName), // 0
				insertOrder, // 1
				string.Join(",", updateValuesInserted.ToArray()), // 2
				"inserted",  // 3
				string.Format(cursorInserted, "cur_updated"), // 4
				insertValues, // 5
				auditSettings.AuditUpdatedColumnsOnly ? updateIfColumnUpdated : string.Empty, // 6
				"deleted",	// 7
				string.Format(cursorDeleted, "cur_deleted"),	// 8
				check	// 9
				);
			}
			else
			{
				// Update branch for every row: a single cursor over inserted, with an audit row
				// written for each updated row whether its values changed or not.
				sqlUpdatedFetch.AppendFormat(@"                DECLARE cur_updated CURSOR LOCAL FAST_FORWARD FOR
                SELECT {2} FROM {3}

                OPEN cur_updated
                {4}
                WHILE @@FETCH_STATUS = 0
                BEGIN
                    -- Data Details
                    {6}
                    INSERT INTO {0}
                    ({1})
                    VALUES
                    ({5})
", SqlAuditUtilities.EnclosedName(auditTableInfo.TableName), // 0
				insertOrder, // 1
				string.Join(",", updateValuesInserted.ToArray()), // 2
				"inserted",  // 3
				string.Format(cursorInserted, "cur_updated"), // 4
				insertValues, // 5
				auditSettings.AuditUpdatedColumnsOnly ? updateIfColumnUpdated : string.Empty // 6
				);
			}

			// Delete branch: the old values are selected from deleted but fetched into the @COL
			// variables through cursorInserted, so the same VALUES list as the other branches can
			// be used.
			sqlDeletedFetch.AppendFormat(@"            DECLARE cur_deleted CURSOR LOCAL FAST_FORWARD FOR
            SELECT {2} FROM {3}

            OPEN cur_deleted
            {4}
            WHILE @@FETCH_STATUS = 0
            BEGIN
                -- Data Details
                INSERT INTO {0}
                ({1})
                VALUES
                ({5})
", SqlAuditUtilities.EnclosedName(auditTableInfo.TableName), insertOrder, string.Join(",", updateValuesDeleted.ToArray()), "deleted",  string.Format(cursorInserted, "cur_deleted"),  insertValues);

			// Insert Trigger: If we choose to update reference table only if data is different from previous, we have to add to the where statement the fact that we have to check if some date is different, and populate all columns in the audit table (not only the one that are changed)
			// NOTE: for insert it is irrelevant. There could be no data to compare.
			sqlInsertedFetch.AppendFormat(@"                    -- Transaction Details
                    INSERT INTO {0}
                    ({1}, [{8}TableId], [{8}AuditTableId], {2}, {3})
                    VALUES
                    (SCOPE_IDENTITY(), {4}, {5}, {6}, {7})

                    {9}
                END
                
                CLOSE cur_inserted
                DEALLOCATE cur_inserted",
	SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName),
	SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "AuditId"),
	SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"UpdatedBitmask"),
	SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "ActionType"),
	string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, tableInfo.TableName.Replace("'","''")),
	string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, auditTableInfo.TableName.Replace("'","''")),
	"COLUMNS_UPDATED()",
	"'I'",
	auditSettings.AuditColumnsPrefix,
	string.Format(cursorInserted, "cur_inserted"));

			// Second half for changed rows only: the transaction row is written inside the IF
			// block, the END closes that block, and both cursors are then advanced together before
			// being closed.
			if (auditSettings.FireUpdateTriggerForDifferentValuesOnly)
			{
				sqlUpdatedFetch.AppendFormat(@"                    -- Transaction Details
                    INSERT INTO {0}
                    ({1}, [{8}TableId], [{8}AuditTableId], {2}, {3})
                    VALUES
                    (SCOPE_IDENTITY(), {4}, {5}, {6}, {7})
                END
                    {9}
                    {10}
                END
                
                CLOSE cur_updated
                DEALLOCATE cur_updated
                CLOSE cur_deleted
                DEALLOCATE cur_deleted",
					SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName),
					SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "AuditId"),
					SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "UpdatedBitmask"),
					SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "ActionType"),
					string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, tableInfo.TableName.Replace("'", "''")),
					string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, auditTableInfo.TableName.Replace("'", "''")),
					"COLUMNS_UPDATED()",
					"'U'",
					auditSettings.AuditColumnsPrefix,
					string.Format(cursorInserted, "cur_updated"),
					string.Format(cursorDeleted, "cur_deleted"));
			}
			else
			{
				// Second half for every row. SCOPE_IDENTITY() returns the AuditId that the
				// preceding detail INSERT generated in this scope, which links the transaction row
				// to the detail row; COLUMNS_UPDATED() supplies the bitmask and 'U' the action.
				sqlUpdatedFetch.AppendFormat(@"                    -- Transaction Details
                    INSERT INTO {0}
                    ({1}, [{8}TableId], [{8}AuditTableId], {2}, {3})
                    VALUES
                    (SCOPE_IDENTITY(), {4}, {5}, {6}, {7})

                    {9}
                END
                
                CLOSE cur_updated
                DEALLOCATE cur_updated",
					SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName),
					SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "AuditId"),
					SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "UpdatedBitmask"),
					SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "ActionType"),
					string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, tableInfo.TableName.Replace("'", "''")),
					string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, auditTableInfo.TableName.Replace("'", "''")),
					"COLUMNS_UPDATED()",
					"'U'",
					auditSettings.AuditColumnsPrefix,
					string.Format(cursorInserted, "cur_updated"));
			}

			// Delete second half, with action 'D'; single quotes in the table names are doubled so
			// the OBJECT_ID literal stays valid.
			sqlDeletedFetch.AppendFormat(@"                -- Transaction Details
                INSERT INTO {0}
                ({1}, [{8}TableId], [{8}AuditTableId], {2}, {3})
                VALUES
                (SCOPE_IDENTITY(), {4}, {5}, {6}, {7})

                {9}
            END
                
            CLOSE cur_deleted
            DEALLOCATE cur_deleted",
				SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName),
				SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "AuditId"),
				SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "UpdatedBitmask"),
				SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "ActionType"),
				string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, tableInfo.TableName.Replace("'", "''")),
				string.Format("OBJECT_ID('{0}.{1}')", tableInfo.SchemaName, auditTableInfo.TableName.Replace("'", "''")),
				"COLUMNS_UPDATED()",
				"'D'",
				auditSettings.AuditColumnsPrefix,
				string.Format(cursorInserted, "cur_deleted"));

			// Declares every variable once, at the top of the trigger, because every branch
			// fetches into them. The old-value variables take their types from the same index in
			// columnTypesCursor.
			string insertDeclaration = string.Empty;
			string deleteDeclaration = string.Empty;
			for (int j = 0; j < insertValuesCursor.Count; j++)
			{
				insertDeclaration += string.Format("DECLARE {0} {1}\r\n", insertValuesCursor[j], columnTypesCursor[j]);
			}
			for (int j = 0; j < deleteValuesCursor.Count; j++)
			{
				deleteDeclaration += string.Format("DECLARE {0} {1}\r\n", deleteValuesCursor[j], columnTypesCursor[j]);
			}


			// The branch is chosen by the pseudo-tables: rows in both means update, rows only in
			// inserted means insert, and anything else means delete. A statement that affects no
			// rows falls into the delete branch, whose cursor is empty, so no audit row is
			// written.
			sql.AppendFormat(@"
-- VARIABLES
{4}
{5}
IF (SELECT COUNT(*) FROM inserted) > 0 
        BEGIN 
            IF (SELECT COUNT(*) FROM deleted) > 0 
            BEGIN 
            -- update
{0}
            END 
            ELSE 
            BEGIN 
            -- insert 
{1}
            END 
        END 
        ELSE 
        BEGIN 
        -- delete 
{2}
        END 
SET NOCOUNT OFF
GO

{3}
",sqlUpdatedFetch.ToString(), 
				sqlInsertedFetch.ToString(),
				sqlDeletedFetch.ToString(),
				"SET QUOTED_IDENTIFIER OFF\r\nGO\r\nSET ANSI_NULLS ON\r\nGO\r\n",
				insertDeclaration,
				deleteDeclaration);

			return sql.ToString();
		}
		

		/// <summary>
		/// Called with the audit TableInfo. It emits the CREATE TABLE with a leading AuditId
		/// identity column, the clustered primary key, the selected indexes, and a view that joins
		/// each audit row to its transaction row.
		/// </summary>
		private string generateDDLScript(TableInfo tableInfo)
		{
			string schemaName = tableInfo.SchemaName;
			string tableName = tableInfo.TableName;
			DataTable tableSchema = tableInfo.TableSchema;

			StringBuilder sql = new StringBuilder();

			sql = sql.AppendFormat(
				@"/* ******************************************************************
   SQL Audit - by Alex Sample - http://sqlaudit.example
   Audit Table for {0}.{1} Table
   Creation Date: {2}
   ****************************************************************** */", 
				SqlAuditUtilities.EnclosedName(tableInfo.SchemaName),
				SqlAuditUtilities.EnclosedName(tableInfo.TableName),
				DateTime.Now.ToString());

			sql = sql.Append("\r\n");

			sql = sql.AppendFormat(@"CREATE TABLE {0}.{1} (
", SqlAuditUtilities.EnclosedName(schemaName), SqlAuditUtilities.EnclosedName(tableName));

			// AuditId is the identity that SCOPE_IDENTITY() returns in the trigger, and that the
			// view and the transactions table join on.
			sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"AuditId")+ " [int] IDENTITY(1, 1) NOT NULL,\r\n");

			// An empty filter with the sort "ColumnOrdinal" returns all rows in column order, so
			// the shifted ordinals from buildAuditTable decide the column sequence.
			DataRow[] fields = tableSchema.Select("", "ColumnOrdinal");

			int fieldCount = 0;
			foreach (DataRow fieldRow in fields)
			{
				fieldCount++;
				sql = sql.AppendFormat("\t{0} {1}", SqlAuditUtilities.EnclosedName((string)fieldRow["ColumnName"]), fieldRow["DataTypeName"]);
				
				string dataTypeName = (string)fieldRow["DataTypeName"];
				// Same size rules as the trigger variables: decimal(p,s), sized types below 8000
				// get " (n)", and larger ones get " (MAX)".
				if (dataTypeName == "decimal" || dataTypeName == "numeric")
					sql = sql.AppendFormat("({0},{1})", fieldRow["NumericPrecision"], fieldRow["NumericScale"]);
				
				if (dataTypeName == "binary" ||
					dataTypeName == "char" ||
					dataTypeName == "nchar" ||
					dataTypeName == "nvarchar" || 
					dataTypeName == "varbinary" || 
					dataTypeName == "varchar")
				{
					int columnSize = (int)fieldRow["ColumnSize"];
					if (columnSize < 8000)
						sql = sql.AppendFormat(" ({0})", fieldRow["ColumnSize"]);
					else
						sql = sql.Append(" (MAX)");
				}
				
				if (fieldRow["IsIdentity"] != DBNull.Value && (bool)fieldRow["IsIdentity"] == true)
					sql = sql.Append(" IDENTITY (1,1)");
				
				// The DEFAULT text is written as given, so it has to be a valid T-SQL default
				// expression.
				if (fieldRow["DEFAULT"] != DBNull.Value && (string)fieldRow["DEFAULT"] != string.Empty)
					sql = sql.AppendFormat(" DEFAULT {0}", fieldRow["DEFAULT"]);

				sql = sql.Append((bool)fieldRow["AllowDBNull"] ? " NULL" : " NOT NULL");
				
				// Adds a comma after every column except the last, so the column list closes
				// cleanly before ")".
				if (fieldCount < fields.Length)
					sql = sql.Append(",\r\n");
			}
			sql = sql.AppendFormat("\r\n) ON {0}", SqlAuditUtilities.EnclosedName(auditSettings.TablesFileGroupName));
			sql = sql.Append("\r\nGO\r\n\r\n");

			// The primary key on AuditId is descending; its name combines the audit table name
			// with the audit column prefix.
			sql = sql.AppendFormat("ALTER TABLE {0}.{1} ADD\r\n\tCONSTRAINT {2} PRIMARY KEY CLUSTERED\r\n\t(\r\n\t\t{3} DESC\r\n\t) ON [PRIMARY]\r\nGO\r\n",
				SqlAuditUtilities.EnclosedName(schemaName), 
				SqlAuditUtilities.EnclosedName(tableName), 
				SqlAuditUtilities.EnclosedName("PK_"+tableName+auditSettings.AuditColumnsPrefix+"AuditIdId"),
				SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix + "AuditId"));

			// An index is created when it is marked CreateIndex, or when it is Inherited and the
			// settings copy either all source indexes or, under IndexesForSourcePrimaryKey, only
			// the primary-key index.
			foreach (AuditIndex index in tableInfo.Indexes.Values)
			{
				if (index.IndexGeneration == IndexGenerateAction.CreateIndex || 
					((index.IndexGeneration == IndexGenerateAction.Inherited) && (auditSettings.IndexesAction == IndexesAction.SameIndexesAsSourceTable ||
					(auditSettings.IndexesAction == IndexesAction.IndexesForSourcePrimaryKey && index.IsPrimaryKey == true))))
				{
					List<string> columns = new List<string>();
					foreach (string columnName in index.Columns)
					{
						// Excluded columns are dropped from the index. If none are left, the index
						// is skipped, because the audit table has none of its columns.
						if (!tableInfo.ExcludedColumns.Contains(columnName))
							columns.Add(columnName);
					}
					
					if(columns.Count > 0)
						sql = sql.AppendFormat("\r\nCREATE INDEX {0} ON {1}.{2} ({3}) ON {4}\r\nGO\r\n",
							SqlAuditUtilities.EnclosedName(index.IndexName+auditSettings.AuditTablesSuffix), 
							SqlAuditUtilities.EnclosedName(tableInfo.SchemaName), 
							SqlAuditUtilities.EnclosedName(tableInfo.TableName), 
							string.Join(", ", columns.ToArray()), SqlAuditUtilities.EnclosedName(auditSettings.IndexesFileGroupName));
				}
			}

			sql = sql.Append("\r\n");
			// The view is named after the audit table plus "_View" and reads the transactions
			// table from dbo. It keeps only rows whose AuditTableId is this table's object id.
			// Each optional audit column carries its own trailing comma, so leaving any of them
			// out still gives a valid select list.
			sql = sql.AppendFormat(@"SET QUOTED_IDENTIFIER ON 
GO
SET ANSI_NULLS ON 
GO

CREATE VIEW {0}
AS
SELECT   
    {1}.[{10}TransactionId], 
    {2}
    {3}
    {4}
    {5} 
    {6}
    {7}
    {1}.[{10}UpdatedBitmask], 
    {1}.[{10}ActionType], 
    {8}.*
FROM [dbo].{1} 
INNER JOIN {8} ON {1}.[{10}AuditId] = {8}.[{10}AuditId]
WHERE {1}.[{10}AuditTableId] = OBJECT_ID({9})

GO
SET QUOTED_IDENTIFIER OFF 
GO
SET ANSI_NULLS ON 
GO

",
				string.Format("{0}.{1}", SqlAuditUtilities.EnclosedName(tableInfo.SchemaName), SqlAuditUtilities.EnclosedName(tableInfo.TableName+"_View")), // 0
				SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName),
				(auditSettings.AuditColumns & AuditColumns.UserSID) == AuditColumns.UserSID
				?  string.Format("{0}.[{1}UserSID],", SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName), auditSettings.AuditColumnsPrefix)
				: string.Empty,
				(auditSettings.AuditColumns & AuditColumns.UserName) == AuditColumns.UserName
				?  string.Format("{0}.[{1}UserName],", SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName), auditSettings.AuditColumnsPrefix)
				: string.Empty,
				(auditSettings.AuditColumns & AuditColumns.HostId) == AuditColumns.HostId
				?  string.Format("{0}.[{1}HostId],", SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName), auditSettings.AuditColumnsPrefix)
				: string.Empty,
				(auditSettings.AuditColumns & AuditColumns.HostName) == AuditColumns.HostName
				?  string.Format("{0}.[{1}HostName],", SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName), auditSettings.AuditColumnsPrefix)
				: string.Empty,
				(auditSettings.AuditColumns & AuditColumns.ApplicationName) == AuditColumns.ApplicationName
				?  string.Format("{0}.[{1}ApplicationName],", SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName), auditSettings.AuditColumnsPrefix)
				: string.Empty,
				(auditSettings.AuditColumns & AuditColumns.AuditDateTime) == AuditColumns.AuditDateTime
				?  string.Format("{0}.[{1}AuditDateTime],", SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName), auditSettings.AuditColumnsPrefix)
				: string.Empty,
				string.Format("{0}.{1}", SqlAuditUtilities.EnclosedName(tableInfo.SchemaName), SqlAuditUtilities.EnclosedName(tableName)),
				string.Format("'{0}.{1}'", SqlAuditUtilities.EnclosedName(tableInfo.SchemaName), SqlAuditUtilities.EnclosedName(tableName.Replace("'", "''"))),
				auditSettings.AuditColumnsPrefix
				);

			return sql.ToString();
		}
		
		/// <summary>
		/// Public entry point: builds the complete script for every table in the collection and
		/// returns it as one string.
		/// </summary>
		public string GenerateDDLScriptForAuditTables(TableInfoCollection tablesInfo)
		{
			SqlConnection cn = new SqlConnection(auditSettings.ConnectionString);

			// Parses the connection string only to read InitialCatalog, which names the database
			// in the header and in the USE statement.
			SqlConnectionStringBuilder cnsb = new SqlConnectionStringBuilder(auditSettings.ConnectionString);

			string result;
			try
			{
				// Cleared for the whole generation; the finally block sets it back to true even
				// when generation throws.
				SqlAuditENS.emitSignal = false;

				StringBuilder sql = new StringBuilder();

				sql = sql.AppendFormat(
@"/* ******************************************************************
   SQL Audit {0}
   http://sqlaudit.example - by Alex Sample
   DataBase: {1}
   Script Date: {2} 
   ******************************************************************
   BEGIN OF SQL AUDIT SCRIPT
   ****************************************************************** */", 
					GetType().Assembly.GetName().Version.ToString(),
					SqlAuditUtilities.EnclosedName(cnsb.InitialCatalog),
					DateTime.Now.ToString());

				sql = sql.AppendFormat(@"

USE {0}
GO
", SqlAuditUtilities.EnclosedName(cnsb.InitialCatalog));

				// The pre-scripts are added only for the two "all" actions; the trigger-only
				// actions get no pre or post script.
				if (auditSettings.ScriptAction == ScriptAction.CreateAllAuditTablesTriggersAndViews)
					sql = sql.AppendFormat(@"{0}

", auditSettings.PreAuditCreateScript);

				if (auditSettings.ScriptAction == ScriptAction.DropAllAuditTablesTriggersAndViews)
					sql = sql.AppendFormat(@"{0}

", auditSettings.PreAuditDropScript);

				cn.Open();

				if (auditSettings.ScriptAction == ScriptAction.CreateAllAuditTablesTriggersAndViews)
				{
					// The shared transactions table is created before any per-table script,
					// because every trigger inserts into it and every view joins to it.
					sql = sql.AppendFormat(
@"/* ******************************************************************
   SQL Audit - by Alex Sample - http://sqlaudit.example
   Transactions Audit Table
   Creation Date: {0}
   ****************************************************************** */",
					DateTime.Now.ToString());

					sql = sql.Append("\r\n");
					sql = sql.AppendFormat(@"CREATE TABLE [dbo].{0} 
(", SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName));
		
					// TableName and AuditTableName are computed from the stored object ids with
					// object_name, so they always show the current object names.
					sql = sql.AppendFormat(@"
	[{0}TransactionId] [int] IDENTITY (1, 1) NOT NULL,
	[{0}AuditId] [int] NOT NULL,
	[{0}TableId] [int] NOT NULL,
	[{0}AuditTableId] [int] NOT NULL,
	[{0}TableName] AS (object_name([{0}TableId])),
	[{0}AuditTableName] AS (object_name([{0}AuditTableId])),
",
						auditSettings.AuditColumnsPrefix);

					// Each optional column has a DEFAULT drawn from the session, such as
					// SUSER_SNAME() or GETDATE(), so the triggers can leave these NOT NULL columns
					// out of their INSERT.
					if ((auditSettings.AuditColumns & AuditColumns.UserSID) == AuditColumns.UserSID)
						sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"UserSID")+" varbinary(85) DEFAULT SUSER_SID() NOT NULL,\r\n");

					if ((auditSettings.AuditColumns & AuditColumns.UserName) == AuditColumns.UserName)
						sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"UserName")+" nvarchar(256) DEFAULT SUSER_SNAME() NOT NULL,\r\n");
					
					if ((auditSettings.AuditColumns & AuditColumns.HostId) == AuditColumns.HostId)
						sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"HostId")+" char(8) DEFAULT HOST_ID() NOT NULL,\r\n");
					
					if ((auditSettings.AuditColumns & AuditColumns.HostName) == AuditColumns.HostName)
						sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"HostName")+" nvarchar(256) DEFAULT HOST_NAME() NOT NULL,\r\n");
				
					if ((auditSettings.AuditColumns & AuditColumns.ApplicationName) == AuditColumns.ApplicationName)
						sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"ApplicationName")+" nvarchar(256) DEFAULT APP_NAME() NOT NULL,\r\n");
					if ((auditSettings.AuditColumns & AuditColumns.AuditDateTime) == AuditColumns.AuditDateTime)
						sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"AuditDateTime")+" DateTime DEFAULT GETDATE() NOT NULL,\r\n");
			
					// Holds the COLUMNS_UPDATED() value the triggers write; ActionType holds 'I',
					// 'U' or 'D'.
					sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"UpdatedBitmask")+" varbinary(10) NOT NULL,\r\n");
					sql = sql.Append("\t"+SqlAuditUtilities.EnclosedName(auditSettings.AuditColumnsPrefix+"ActionType")+" char(1) NOT NULL\r\n");
					
					sql = sql.AppendFormat(") ON {0}\r\nGO\r\n\r\n", SqlAuditUtilities.EnclosedName(auditSettings.TablesFileGroupName));

					// Adds the descending clustered key on TransactionId, plus indexes pairing
					// AuditId with TableId and with AuditTableId, which serve the view's join and
					// filter.
					sql = sql.AppendFormat(
						@"ALTER TABLE [dbo].{0} WITH NOCHECK ADD 
	CONSTRAINT {1} PRIMARY KEY  CLUSTERED 
	(
		[{5}TransactionId] DESC
	)  ON [PRIMARY] 
GO

 CREATE  INDEX {2} ON [dbo].{0}({4}, [{5}TableId]) ON [PRIMARY]
GO

 CREATE  INDEX {3} ON [dbo].{0}({4}, [{5}AuditTableId]) ON [PRIMARY]
GO

",
						SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName),
						SqlAuditUtilities.EnclosedName("PK_"+auditSettings.TransactionsAuditTableName),
						SqlAuditUtilities.EnclosedName("IX_"+auditSettings.TransactionsAuditTableName),
						SqlAuditUtilities.EnclosedName("IX_"+auditSettings.TransactionsAuditTableName+"_1"),
						SqlAuditUtilities.EnclosedName(string.Format("{0}AuditId", auditSettings.AuditColumnsPrefix)),
						auditSettings.AuditColumnsPrefix
						);

				}
				int count = 0;
				// Progress is reported before each table, including excluded ones, and DoEvents
				// lets a Windows Forms UI repaint during the loop.
				foreach(TableInfo table in tablesInfo.Values)
				{
					if (ProgressChange != null)
					{
						ProgressChange(++count, tablesInfo.Values.Count);
						System.Windows.Forms.Application.DoEvents();
					}

					if (!table.Excluded)
					{
						try 
						{
							// The handler sees the script before it is appended and may replace it
							// through the ref parameter.
							string generatedTableAuditScript = generateDDLScriptForAuditTable(table);
							if (TableScriptGenerated != null)
								TableScriptGenerated(table, ref generatedTableAuditScript);
							sql = sql.Append(generatedTableAuditScript);
						}
						catch(Exception ex)
						{
							// The error is rethrown with the enclosed schema and table name in the
							// message, and the original exception is kept as the inner exception.
							throw new ApplicationException(string.Format("An error has occurred during {0}.{1} Audit Table script generation: {2}", 
								SqlAuditUtilities.EnclosedName(table.SchemaName),
								SqlAuditUtilities.EnclosedName(table.TableName), ex.Message), ex);
						}
					}
				}

				if (auditSettings.ScriptAction == ScriptAction.CreateAllAuditTablesTriggersAndViews)
					sql = sql.AppendFormat(@"{0}

", auditSettings.PostAuditCreateScript);

				// The transactions table is dropped after the per-table drops, which have already
				// removed the views that reference it.
				if (auditSettings.ScriptAction == ScriptAction.DropAllAuditTablesTriggersAndViews)
				{
					sql = sql.AppendFormat(@"DROP TABLE {0}.{1}
GO

", SqlAuditUtilities.EnclosedName("dbo"), SqlAuditUtilities.EnclosedName(auditSettings.TransactionsAuditTableName));

					sql = sql.AppendFormat(@"{0}

", auditSettings.PostAuditDropScript);
				}

				// Reports completion as (total, total) after the last table.
				if (ProgressChange != null)
				{
					ProgressChange(tablesInfo.Values.Count, tablesInfo.Values.Count);
					System.Windows.Forms.Application.DoEvents();
				}


				sql = sql.AppendFormat(
					@"/* ******************************************************************
   END OF SQL AUDIT SCRIPT - http://sqlaudit.example
   ****************************************************************** */");

				sql = sql.Append("\r\n");

				result = sql.ToString();
			}
			finally
			{
				// Closes the connection and restores emitSignal on every exit path.
				cn.Close();

				SqlAuditENS.emitSignal = true;
			}
			return result;
		}

		/// <summary>
		/// Returns the per-table part of the script for the current ScriptAction, or an empty
		/// string for any other action.
		/// </summary>
		private string generateDDLScriptForAuditTable(TableInfo tableInfo)
		{
			string fullScript = string.Empty;
			if (auditSettings.ScriptAction == ScriptAction.CreateAllAuditTablesTriggersAndViews || auditSettings.ScriptAction == ScriptAction.CreateTriggersOnly)
			{
				// Tables whose names already end with the audit suffix are taken to be audit
				// tables and are not given audit objects of their own.
				if (!tableInfo.TableName.EndsWith(auditSettings.AuditTablesSuffix))
				{
					TableInfo auditTableInfo = buildAuditTable(tableInfo);
					string triggerScript = buildTriggersForAudit(tableInfo, auditTableInfo);
					// With create-all, the table DDL comes before the trigger, because the trigger
					// inserts into that table; the trigger-only action emits just the trigger.
					fullScript = string.Format("{0}{1}", 
						auditSettings.ScriptAction == ScriptAction.CreateAllAuditTablesTriggersAndViews ? generateDDLScript(auditTableInfo) : string.Empty,
						triggerScript);
				}
			}
			else if (auditSettings.ScriptAction == ScriptAction.DropAllAuditTablesTriggersAndViews || auditSettings.ScriptAction == ScriptAction.DropTriggersOnly)
			{
				// The drop branch tests the enclosed name against the suffix followed by a closing
				// bracket, to skip audit tables the same way the create branch does.
				if (!SqlAuditUtilities.EnclosedName(tableInfo.TableName).EndsWith(auditSettings.AuditTablesSuffix+"]"))
				{
					if (auditSettings.ScriptAction == ScriptAction.DropAllAuditTablesTriggersAndViews)
					{
						// The view is dropped before its table. Its name, table name plus suffix
						// plus "_View", matches the name generateDDLScript gives the view of the
						// audit table.
						fullScript = string.Format("DROP VIEW {0}\r\nGO\r\n", string.Format("{0}.{1}", 
							SqlAuditUtilities.EnclosedName(tableInfo.SchemaName), SqlAuditUtilities.EnclosedName(tableInfo.TableName+auditSettings.AuditTablesSuffix+"_View")));

						fullScript += string.Format("DROP TABLE {0}.{1}\r\nGO\r\n", 
							SqlAuditUtilities.EnclosedName(tableInfo.SchemaName), SqlAuditUtilities.EnclosedName(tableInfo.TableName+auditSettings.AuditTablesSuffix));
					}

					// Both drop actions remove the trigger, named the same way as in
					// buildTriggersForAudit.
					fullScript += string.Format("DROP TRIGGER {0}\r\nGO\r\n", 
						SqlAuditUtilities.EnclosedName(tableInfo.TableName+auditSettings.AuditTriggersSuffix));
				}
			}

			return fullScript;
		}
	}
}
