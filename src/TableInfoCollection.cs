using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SqlAudit
{
    /// <summary>
    /// TableInfo Collection object used by Sql Audit.
    /// </summary>
    [ReadOnly(true)]
    [Localizable(true)]
    public class TableInfoCollection : SerializableDictionary<SchemaTablePair, TableInfo> 
    {

        /// <summary>
        /// Creates a new instance of TableInfoCollection
        /// </summary>
        public TableInfoCollection() 
        {
        }

        /// <summary>
        /// Checks whether a SchemaTablePair is contained in the collection.
        /// </summary>
        public new bool ContainsKey(SchemaTablePair schemaTablePair)
        {
            // Matches schema and table names ignoring case, unlike the base dictionary's own key
            // equality. Each lookup walks every key, so it costs O(n).
            foreach (SchemaTablePair k in this.Keys)
            {
                if (string.Compare(k.SchemaName, schemaTablePair.SchemaName, true) == 0 && string.Compare(k.TableName, schemaTablePair.TableName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether a TableInfo is contained in the collection.
        /// </summary>
        public new bool ContainsValue(TableInfo tableInfo)
        {
            foreach (TableInfo table in this.Values)
            {
                // Compares by schema and table name only, ignoring case. Any other difference
                // between TableInfo objects is not considered.
                if (string.Compare(table.SchemaName, tableInfo.SchemaName, true) == 0 && string.Compare(table.TableName, tableInfo.TableName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the TableInfo based on the SchemaTablePair object.
        /// </summary>
        public new TableInfo this[SchemaTablePair schemaTablePair]
        {
            get
            {
                foreach (SchemaTablePair k in this.Keys)
                {
                    // The stored key instance found by the case-insensitive match is used to index
                    // the base dictionary, so the base lookup succeeds for it.
                    if (string.Compare(k.SchemaName, schemaTablePair.SchemaName, true) == 0 && string.Compare(k.TableName, schemaTablePair.TableName, true) == 0)
                    {
                        return base[k];
                    }
                }
                // Returns null on a miss instead of throwing KeyNotFoundException as the base
                // indexer does.
                return null;
            }
        }

        /// <summary>
        /// Removes a table from the collection.
        /// </summary>
        public new void Remove(SchemaTablePair schemaTablePair)
        {
            foreach (SchemaTablePair k in this.Keys)
            {
                if (string.Compare(k.SchemaName, schemaTablePair.SchemaName, true) == 0 && string.Compare(k.TableName, schemaTablePair.TableName, true) == 0)
                {
                    // Returning right after the removal avoids changing the Keys collection again
                    // while it is still being enumerated.
                    base.Remove(k);
                    return;
                }
            }
            // A missing table throws here, whereas the base Remove returns false. Both names are
            // passed through EnclosedName in the message.
            throw new ArgumentException(string.Format("Unable to find table {0}.{1}.", SqlAudit.SqlAuditUtilities.EnclosedName(schemaTablePair.SchemaName), SqlAudit.SqlAuditUtilities.EnclosedName(schemaTablePair.TableName)));
        }
    }
}
