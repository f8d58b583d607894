using System.ComponentModel;
using SqlAudit.Design;

namespace SqlAudit
{
    /// <summary>
    /// Excluded Column Collection used for Sql Audit.
    /// </summary>
    [Editor(typeof(ExcludedColumnCollectionTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Category("Auditing Options")]
    [Localizable(true)]
    public class ExcludedColumnCollection : System.Collections.Specialized.StringCollection
    {
        /// <summary>
        /// Creates a new instance of ExcludedColumnCollection.
        /// </summary>
        public ExcludedColumnCollection() : base()
        {
        }

        /// <summary>
        /// Adds a column to the collection
        /// </summary>
        public new int Add(string columnName)
        {
            // The signal fires before the add happens. Duplicate names are not checked, so adding
            // the same column twice stores it twice.
            SqlAuditENS.Signal(this, "ExcludedColumn");
            return base.Add(columnName);
        }

        /// <summary>
        /// Removes a column from a collection
        /// </summary>
        public new void Remove(string columnName)
        {
            // The signal fires even when the name is not in the collection and nothing is removed.
            SqlAuditENS.Signal(this, "ExcludedColumn");
            base.Remove(columnName);
        }

        /// <summary>
        /// Gets or sets the item in the specified index.
        /// </summary>
        public new string this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                // Only the setter signals; reads pass straight through. An index out of range
                // throws after the signal has already been sent.
                SqlAuditENS.Signal(this, "ExcludedColumn");
                base[index] = value;
            }
        }
    }
}
