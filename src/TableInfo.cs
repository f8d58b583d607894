using System;
using System.Collections.Generic;
using System.Data;

namespace SqlAudit
{
    /// <summary>
    /// A table to audit: its names, its schema in the layout of SqlDataReader.GetSchemaTable(), its indexes and its auditing options.
    /// </summary>
    [Serializable]
    public class TableInfo
    {
        private string schemaName;
        private string tableName;
        private DataTable tableSchema;
        private AuditIndexCollection indexes;
        private ExcludedColumnCollection excludedColumns;
        private List<CustomAuditColumn> customAuditColumns;
        private bool excluded;

        /// <summary>
        /// Creates a new instance of TableInfo.
        /// </summary>
        public TableInfo()
        {
            this.tableSchema = new DataTable("SchemaTable");
            this.tableSchema.Columns.Add("ColumnName", typeof(string));
            this.tableSchema.Columns.Add("ColumnOrdinal", typeof(int));
            this.tableSchema.Columns.Add("ColumnSize", typeof(int));
            this.tableSchema.Columns.Add("NumericPrecision", typeof(short));
            this.tableSchema.Columns.Add("NumericScale", typeof(short));
            this.tableSchema.Columns.Add("DataTypeName", typeof(string));
            this.tableSchema.Columns.Add("IsKey", typeof(bool));
            this.tableSchema.Columns.Add("AllowDBNull", typeof(bool));
            this.tableSchema.Columns.Add("IsIdentity", typeof(bool));
            this.tableSchema.Columns.Add("IsExpression", typeof(bool));
            this.indexes = new AuditIndexCollection();
            this.excludedColumns = new ExcludedColumnCollection();
            this.customAuditColumns = new List<CustomAuditColumn>();
        }

        /// <summary>
        /// Creates a new instance of TableInfo.
        /// </summary>
        /// <param name="schemaName">The schema name.</param>
        /// <param name="tableName">The table name.</param>
        public TableInfo(string schemaName, string tableName) : this()
        {
            this.schemaName = schemaName;
            this.tableName = tableName;
        }

        /// <summary>
        /// Gets or sets the schema name.
        /// </summary>
        public string SchemaName
        {
            get
            {
                return this.schemaName;
            }
            set
            {
                this.schemaName = value;
            }
        }

        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        public string TableName
        {
            get
            {
                return this.tableName;
            }
            set
            {
                this.tableName = value;
            }
        }

        /// <summary>
        /// Gets or sets the table schema, one row a column, as SqlDataReader.GetSchemaTable() gives it.
        /// </summary>
        public DataTable TableSchema
        {
            get
            {
                return this.tableSchema;
            }
            set
            {
                this.tableSchema = value;
            }
        }

        /// <summary>
        /// Gets or sets the indexes of the table.
        /// </summary>
        public AuditIndexCollection Indexes
        {
            get
            {
                return this.indexes;
            }
            set
            {
                this.indexes = value;
            }
        }

        /// <summary>
        /// Gets or sets the columns left out of the audit table.
        /// </summary>
        public ExcludedColumnCollection ExcludedColumns
        {
            get
            {
                return this.excludedColumns;
            }
            set
            {
                this.excludedColumns = value;
            }
        }

        /// <summary>
        /// Gets the custom columns added to the audit table.
        /// </summary>
        public List<CustomAuditColumn> CustomAuditColumns
        {
            get
            {
                return this.customAuditColumns;
            }
        }

        /// <summary>
        /// Gets or sets whether the table is left out of the script.
        /// </summary>
        public bool Excluded
        {
            get
            {
                return this.excluded;
            }
            set
            {
                this.excluded = value;
            }
        }

        /// <summary>
        /// Deletes the schema rows of the given columns and commits the deletion.
        /// </summary>
        /// <param name="columns">The names of the columns to remove.</param>
        public void RemoveColumns(ExcludedColumnCollection columns)
        {
            foreach (DataRow dr in this.tableSchema.Select())
            {
                if (columns.Contains((string)dr["ColumnName"]))
                {
                    dr.Delete();
                }
            }
            this.tableSchema.AcceptChanges();
        }
    }
}
