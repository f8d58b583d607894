namespace SqlAudit {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Encapsulates an index creation instruction to be applied to an auditing table
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Serializable]
    public class AuditIndex {
        private string indexName;
        private bool isPrimaryKey;
        private List<string> columns;
        private IndexGenerateAction indexGeneration;

        /// <summary>
        /// Initializes a new instance of the AuditIndex class
        /// </summary>
        public AuditIndex() {
            indexName = String.Empty;
            columns = new List<string>();
            indexGeneration = IndexGenerateAction.Inherited;
            isPrimaryKey = false;
        }

        /// <summary>
        /// Initializes a new instance of the AuditIndex class
        /// </summary>
        /// <param name="indexName">A unique index identifier</param>
        /// <param name="isPrimaryKey">Flag index as the primary key</param>
        /// <param name="columns">Collection of column names contained in the index</param>
        public AuditIndex(string indexName, bool isPrimaryKey, List<string> columns) {
            this.indexName = indexName;
            this.isPrimaryKey = isPrimaryKey;
            // The caller's list is stored by reference, so later changes to it show up in this
            // index.
            this.columns = columns;
            indexGeneration = IndexGenerateAction.Inherited;
        }

        /// <summary>
        /// Initializes a new instance of the AuditIndex class
        /// </summary>
        /// <param name="indexName">A unique index identifier</param>
        /// <param name="isPrimaryKey">Flag index as the primary key</param>
        /// <param name="columns">Variatic list of columns contained in the index</param>
        public AuditIndex(string indexName, bool isPrimaryKey, params string[] columns) {
            // This constructor leaves indexGeneration at the enum's zero value rather than setting
            // Inherited as the other constructors do.
            this.indexName = indexName;
            this.isPrimaryKey = isPrimaryKey;
            // Copies the array, so later changes to the argument array do not affect the index.
            this.columns = new List<string> (columns);
        }

        /// <summary>
        /// Gets or sets the index name
        /// </summary>
        [ReadOnly(true)]
        public string IndexName {
            get {
                return indexName;
            }
            set {
                // Changing the name does not re-key any AuditIndexCollection holding this index,
                // and raises no notice.
                indexName = value;
            }
        }

        /// <summary>
        /// Gets or sets the collection of columns for the index
        /// </summary>
        [Editor(typeof(SqlAudit.Design.IndexColumnTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [ReadOnly(false)]
        public List<string> Columns {
            get {
                return columns;
            }
            set {
                // Replacing or editing Columns raises no change notice; only IndexGeneration
                // signals.
                columns = value;
            }
        }

        /// <summary>
        /// Gets or sets state of index as the primary key or not
        /// </summary>
        [ReadOnly(true)]
        [DefaultValue(false)]
        public bool IsPrimaryKey {
            get {
                return isPrimaryKey;
            }
            set {
                isPrimaryKey = value;
            }
        }

        /// <summary>
        /// Gets or sets state of index's generation
        /// </summary>
        [ReadOnly(false)]
        [DefaultValue(IndexGenerateAction.Inherited)]
        public IndexGenerateAction IndexGeneration {
            get {
                return indexGeneration;
            }
            set
            {
                SqlAudit.SqlAuditENS.Signal(this, "IndexGeneration");
                indexGeneration = value;
            }
        }
    }
}
