using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using SqlAudit;
using SqlAudit.Design;
using Xunit;

namespace SqlAudit.Tests
{
    public class EditorTests
    {
        /// <summary>Plays the PropertyGrid: types into the dialog's text box and answers.</summary>
        private class TypingEditorService : IServiceProvider, IWindowsFormsEditorService
        {
            private readonly string typed;
            private readonly DialogResult answer;
            public string Shown;

            public TypingEditorService(string typed, DialogResult answer)
            {
                this.typed = typed;
                this.answer = answer;
            }

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            }

            public DialogResult ShowDialog(Form dialog)
            {
                TextBox box = dialog.Controls.OfType<TextBox>().Single();
                this.Shown = box.Text;
                box.Text = this.typed;
                return this.answer;
            }

            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
        }

        [Fact]
        public void IndexColumnEditorReturnsTypedNamesOnOkAndOldValueOnCancel()
        {
            IndexColumnTypeEditor editor = new IndexColumnTypeEditor();
            List<string> columns = new AuditIndex("IX", false, "OrderId").Columns;
            TypingEditorService ok = new TypingEditorService(" CustomerId \r\n\r\nOrderDate", DialogResult.OK);

            object edited = editor.EditValue(null, ok, columns);

            Assert.Equal("OrderId", ok.Shown);
            Assert.Equal(new List<string> { "CustomerId", "OrderDate" }, edited);
            Assert.Same(columns, editor.EditValue(null, new TypingEditorService("Other", DialogResult.Cancel), columns));
            Assert.Equal(new[] { "OrderId" }, columns);
        }

        [Fact]
        public void ExcludedColumnEditorFillsCollectionThroughAddOnOkAndKeepsValueOnCancel()
        {
            ExcludedColumnCollectionTypeEditor editor = new ExcludedColumnCollectionTypeEditor();
            ExcludedColumnCollection excluded = new TableInfo("dbo", "Orders").ExcludedColumns;
            excluded.Add("Note");
            object edited = null;
            List<string> heard = SettingsAndCollectionTests.NoticesDuring(() => edited = editor.EditValue(null, new TypingEditorService("Note\nPhoto", DialogResult.OK), excluded));

            Assert.Equal(new[] { "Note", "Photo" }, ((ExcludedColumnCollection)edited).Cast<string>());
            Assert.Equal(2, heard.Count(name => name == "ExcludedColumn"));
            Assert.Same(excluded, editor.EditValue(null, new TypingEditorService("Other", DialogResult.Cancel), excluded));
        }
    }
}
