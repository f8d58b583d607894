using System;

namespace SqlAudit
{
    /// <summary>
    /// Schema and table name pair, the key of a TableInfoCollection.
    /// </summary>
    [Serializable]
    public class SchemaTablePair : IComparable<SchemaTablePair>
    {
        private string schemaName;
        private string tableName;

        /// <summary>
        /// Creates a new instance of SchemaTablePair.
        /// </summary>
        public SchemaTablePair()
        {
        }

        /// <summary>
        /// Creates a new instance of SchemaTablePair.
        /// </summary>
        /// <param name="schemaName">The schema name.</param>
        /// <param name="tableName">The table name.</param>
        public SchemaTablePair(string schemaName, string tableName)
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
        /// Orders by schema name, then by table name, ignoring case.
        /// </summary>
        public int CompareTo(SchemaTablePair other)
        {
            int result = string.Compare(this.schemaName, other.SchemaName, true);
            if (result == 0)
            {
                result = string.Compare(this.tableName, other.TableName, true);
            }
            return result;
        }
    }
}
