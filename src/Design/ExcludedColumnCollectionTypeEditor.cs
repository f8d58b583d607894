using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace SqlAudit.Design
{
    /// <summary>
    /// PropertyGrid editor of a table's ExcludedColumnCollection.
    /// </summary>
    public class ExcludedColumnCollectionTypeEditor : UITypeEditor
    {
        /// <summary>
        /// The columns are edited in a modal dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the excluded columns; Cancel returns the value unchanged.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            List<string> columns = ColumnListForm.Edit(provider, (ExcludedColumnCollection)value);
            if (columns == null)
            {
                return value;
            }

            ExcludedColumnCollection excludedColumns = new ExcludedColumnCollection();
            foreach (string columnName in columns)
            {
                excludedColumns.Add(columnName);
            }
            return excludedColumns;
        }
    }
}
