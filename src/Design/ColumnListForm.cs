using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace SqlAudit.Design
{
    /// <summary>
    /// Dialog shared by the column list editors: a multi-line text box with one column name a line, OK and Cancel.
    /// </summary>
    internal class ColumnListForm : Form
    {
        private TextBox columnsTextBox;

        /// <summary>
        /// Creates a new instance of ColumnListForm showing the given column names.
        /// </summary>
        public ColumnListForm(IEnumerable columnNames)
        {
            List<string> lines = new List<string>();
            foreach (string columnName in columnNames)
            {
                lines.Add(columnName);
            }

            this.columnsTextBox = new TextBox();
            this.columnsTextBox.Multiline = true;
            this.columnsTextBox.AcceptsReturn = true;
            this.columnsTextBox.ScrollBars = ScrollBars.Vertical;
            this.columnsTextBox.Dock = DockStyle.Fill;
            this.columnsTextBox.Lines = lines.ToArray();

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Dock = DockStyle.Right;

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Dock = DockStyle.Right;

            Panel buttonPanel = new Panel();
            buttonPanel.Height = 30;
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Controls.Add(okButton);
            buttonPanel.Controls.Add(cancelButton);

            this.Text = "Columns";
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Controls.Add(this.columnsTextBox);
            this.Controls.Add(buttonPanel);
        }

        /// <summary>
        /// Shows the dialog through the grid's editor service.
        /// </summary>
        /// <returns>The non-blank trimmed lines when the person answers OK; null on Cancel or without an editor service.</returns>
        public static List<string> Edit(IServiceProvider provider, IEnumerable columnNames)
        {
            IWindowsFormsEditorService editorService = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService == null)
            {
                return null;
            }

            using (ColumnListForm form = new ColumnListForm(columnNames))
            {
                if (editorService.ShowDialog(form) != DialogResult.OK)
                {
                    return null;
                }

                List<string> result = new List<string>();
                foreach (string line in form.columnsTextBox.Lines)
                {
                    if (line.Trim().Length > 0)
                    {
                        result.Add(line.Trim());
                    }
                }
                return result;
            }
        }
    }
}
