using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace SqlAudit.Design
{
    /// <summary>
    /// PropertyGrid editor of AuditIndex.Columns.
    /// </summary>
    public class IndexColumnTypeEditor : UITypeEditor
    {
        /// <summary>
        /// The columns are edited in a modal dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the column list; Cancel returns the value unchanged.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            List<string> columns = ColumnListForm.Edit(provider, (List<string>)value);
            return columns == null ? value : columns;
        }
    }
}
