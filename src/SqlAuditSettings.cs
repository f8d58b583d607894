using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing.Design;

#pragma warning disable 1591, 1570, 0649, 1587
// 1591 Missing XML
// 1570 bad xml
// 0649 unused field
// 1587 "..XML comment is not placed on a valid C# construct."
namespace SqlAudit
{
    /// <summary>
    /// Sql Audit Settings to be used by the Sql Audit Auditor.  This object can be serialized.
    /// </summary>
    [System.Serializable()]
    [DefaultProperty("ScriptAction")]
    public class SqlAuditSettings
    {
        /// <summary>
        /// Backing fields for the settings below. Each one is given its initial value by the
        /// parameterless constructor, and those values must match the DefaultValue attributes.
        /// </summary>
        private string connectionString;
        private string transactionsAuditTableName;
        private AuditColumns auditColumns;
        private TriggerActions triggersActions;
        private string auditTablesSuffix;
        private string auditTriggersSuffix;
        private string tablesFileGroupName;
        private string indexesFileGroupName;
        private ScriptAction scriptAction;
        private string preAuditCreateScript;
        private string postAuditCreateScript;
        private string preAuditDropScript;
        private string postAuditDropScript;
        private IndexesAction indexesAction;
        private string auditColumnsPrefix;
        private bool auditUpdatedColumnsOnly;
        private bool fireUpdateTriggerForDifferentValuesOnly;

        /// <summary>
        /// Creates a new Audit Object.
        /// </summary>
        public SqlAuditSettings()
        {
            // The full set equals 63. If this changes, change the DefaultValue attribute on
            // AuditColumns too, or the property grid will show the wrong value as non-default.
            this.auditColumns = AuditColumns.UserSID | AuditColumns.UserName | AuditColumns.HostId | AuditColumns.ApplicationName | AuditColumns.HostName | AuditColumns.AuditDateTime; // Audit All columns
            this.triggersActions = TriggerActions.Insert | TriggerActions.Update | TriggerActions.Delete; // Triggers created for all actions
            // The values set here and the DefaultValue attributes must stay in step. The grid
            // compares against the attribute to decide what is bold and what Reset restores.
            this.indexesAction = IndexesAction.IndexesForSourcePrimaryKey;
            this.auditTablesSuffix = "_Audit";
            this.auditTriggersSuffix = "_AuditTrigger";
            this.auditColumnsPrefix = "Audit_";
            this.scriptAction = ScriptAction.CreateAllAuditTablesTriggersAndViews;
            // The brackets are part of the stored value; a name set without them is enclosed
            // when the script is written.
            this.tablesFileGroupName = "[PRIMARY]";
            this.indexesFileGroupName = "[PRIMARY]";
            this.transactionsAuditTableName = "Transactions_Audit"; // Table name for transaction logs
            // The custom scripts and the connection string start as empty strings rather than
            // null, so callers can read their length without a null check.
            this.preAuditCreateScript = string.Empty;
            this.postAuditCreateScript = string.Empty;
            this.preAuditDropScript = string.Empty;
            this.postAuditDropScript = string.Empty;
            this.connectionString = string.Empty;
            this.auditUpdatedColumnsOnly = false; // Default to all columns
            // This setting has no change signal in its setter, like AuditUpdatedColumnsOnly, so
            // listeners are not told when either one changes.
            this.fireUpdateTriggerForDifferentValuesOnly = true; // Default is True
        }

        /// <summary>
        /// Creates a new instance of SqlAuditSettings.
        /// </summary>
        /// <param name="connectionString">The Sql Connection String.</param>
        public SqlAuditSettings(string connectionString) : this()
        {
            // This goes straight to the field, so the constructor does no
            // SqlConnectionStringBuilder check and sends no signal, unlike the property setter.
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Gets or sets the Sql Audit Connection String.
        /// </summary>
        [Description("The Sql Audit Connection String")]
        [Category("Audit Settings")]
        [Localizable(true)]
        [ReadOnly(false)]
        [DefaultValue("")]
        public string ConnectionString
        {
            set
            {
                // The builder is created only so that it parses the string. A malformed connection
                // string throws here, before any signal is sent or the field is assigned. A null
                // value does not throw, so the field can still end up null.
                new SqlConnectionStringBuilder(value);
                SqlAuditENS.Signal(this, "ConnectionString");
                this.connectionString = value;
            }
            get
            {
                return this.connectionString;
            }
        }

        /// <summary>
        /// Gets or sets whether the triggers Must be fired for different update values only.
        /// </summary>
        [Category("Behavior")]
        [ReadOnly(false)]
        [Description("Fire Update Trigger for different values only.")]
        [DefaultValue(true)]
        [Localizable(true)]
        public bool FireUpdateTriggerForDifferentValuesOnly
        {
            get
            {
                return this.fireUpdateTriggerForDifferentValuesOnly;
            }
            set
            {
                this.fireUpdateTriggerForDifferentValuesOnly = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to use only the updated columns for an Update or all the columns of the table.
        /// </summary>
        [Description("Audit Only Updated Columns or All Columns.")]
        [DefaultValue(false)]
        [Category("Behavior")]
        [Localizable(true)]
        [ReadOnly(false)]
        public bool AuditUpdatedColumnsOnly
        {
            get
            {
                return this.auditUpdatedColumnsOnly;
            }
            set
            {
                this.auditUpdatedColumnsOnly = value;
            }
        }

        /// <summary>
        /// Gets or sets the wich default Audit Columns must be used.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the wich default Audit Columns must be used.")]
        [DefaultValue(SqlAudit.AuditColumns.UserSID | SqlAudit.AuditColumns.UserName | SqlAudit.AuditColumns.HostId | SqlAudit.AuditColumns.ApplicationName | SqlAudit.AuditColumns.HostName | SqlAudit.AuditColumns.AuditDateTime)]
        [Localizable(true)]
        public AuditColumns AuditColumns
        {
            get
            {
                return this.auditColumns;
            }
            set
            {
                // Listeners are signalled before the field changes, so a handler that reads the
                // property back still sees the old value.
                SqlAuditENS.Signal(this, "AuditColumns");
                this.auditColumns = value;
            }
        }

        /// <summary>
        /// Gets or sets the Audit Tables suffix.
        /// </summary>
        [Category("Naming")]
        [DefaultValue("_Audit")]
        [Description("Gets or sets the Audit Tables suffix.")]
        [Localizable(true)]
        public string AuditTablesSuffix
        {
            get
            {
                return this.auditTablesSuffix;
            }
            set
            {
                // The signal name is "AuditTableSuffix", not the property name, and listeners must
                // match that exact string.
                SqlAuditENS.Signal(this, "AuditTableSuffix");
                this.auditTablesSuffix = value;
            }
        }

        /// <summary>
        /// Gets or sets the Audit Columns prefix.
        /// </summary>
        [Localizable(true)]
        [DefaultValue("Audit_")]
        [Description("Gets or sets the Audit Columns prefix.")]
        [Category("Naming")]
        public string AuditColumnsPrefix
        {
            get
            {
                return this.auditColumnsPrefix;
            }
            set
            {
                SqlAuditENS.Signal(this, "AuditColumnsPrefix");
                this.auditColumnsPrefix = value;
            }
        }

        /// <summary>
        /// Gets or sets the Transactions Audit Table Name
        /// </summary>
        [Description("Gets or sets the Transactions Audit Table Name")]
        [Localizable(true)]
        [DefaultValue("Transactions_Audit")]
        [Category("Naming")]
        public string TransactionsAuditTableName
        {
            get
            {
                return this.transactionsAuditTableName;
            }
            set
            {
                SqlAuditENS.Signal(this, "TransactionsAuditTableName");
                this.transactionsAuditTableName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Audit Triggers suffix.
        /// </summary>
        [Localizable(true)]
        [DefaultValue("_AuditTrigger")]
        [Description("Gets or sets the Audit Triggers suffix.")]
        [Category("Naming")]
        public string AuditTriggersSuffix
        {
            get
            {
                return this.auditTriggersSuffix;
            }
            set
            {
                // The signal name is "AuditTriggerSuffix", singular, not the property name.
                SqlAuditENS.Signal(this, "AuditTriggerSuffix");
                this.auditTriggersSuffix = value;
            }
        }

        /// <summary>
        /// Gets or sets the Triggers actions (INSERT, UPDATE, DELETE).
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the Triggers actions (INSERT, UPDATE, DELETE).")]
        [DefaultValue(TriggerActions.Insert | TriggerActions.Update | TriggerActions.Delete)]
        [Localizable(true)]
        public TriggerActions TriggersActions
        {
            get
            {
                return this.triggersActions;
            }
            set
            {
                // The signal name "TriggerActions" differs from the property name TriggersActions.
                SqlAuditENS.Signal(this, "TriggerActions");
                this.triggersActions = value;
            }
        }

        /// <summary>
        /// Gets or sets the Script Action for Audit.
        /// </summary>
        [Localizable(true)]
        [DefaultValue(ScriptAction.CreateAllAuditTablesTriggersAndViews)]
        [Category("Behavior")]
        [Description("Gets or sets the Script Action for Audit.")]
        public ScriptAction ScriptAction
        {
            get
            {
                return this.scriptAction;
            }
            set
            {
                SqlAuditENS.Signal(this, "ScriptAction");
                this.scriptAction = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the Tables File Group.
        /// </summary>
        [Localizable(true)]
        [Description("Gets or sets the name of the Tables File Group.")]
        [DefaultValue("[PRIMARY]")]
        [Category("Naming")]
        public string TablesFileGroupName
        {
            get
            {
                return this.tablesFileGroupName;
            }
            set
            {
                SqlAuditENS.Signal(this, "TablesFileGroupName");
                this.tablesFileGroupName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the Indexes File Group.
        /// </summary>
        [Localizable(true)]
        [DefaultValue("[PRIMARY]")]
        [Category("Naming")]
        [Description("Gets or sets the name of the Indexes File Group.")]
        public string IndexesFileGroupName
        {
            get
            {
                return this.indexesFileGroupName;
            }
            set
            {
                SqlAuditENS.Signal(this, "IndexesFileGroupName");
                this.indexesFileGroupName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Pre Audit Create script.
        /// </summary>
        [Description("Gets or sets the Pre Audit Create script.")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neu" + "tral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [Category("Behavior")]
        [Localizable(true)]
        [DefaultValue("")]
        public string PreAuditCreateScript
        {
            get
            {
                return this.preAuditCreateScript;
            }
            set
            {
                SqlAuditENS.Signal(this, "PreAuditCreateScript");
                this.preAuditCreateScript = value;
            }
        }

        /// <summary>
        /// Gets or sets the Post Audit Create script.
        /// </summary>
        [Description("Gets or sets the Post Audit Create script.")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neu" + "tral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [Category("Behavior")]
        [Localizable(true)]
        [DefaultValue("")]
        public string PostAuditCreateScript
        {
            get
            {
                return this.postAuditCreateScript;
            }
            set
            {
                SqlAuditENS.Signal(this, "PostAuditCreateScript");
                this.postAuditCreateScript = value;
            }
        }

        /// <summary>
        /// Gets or sets the Pre Audit Drop script.
        /// </summary>
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neu" + "tral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [Description("Gets or sets the Pre Audit Drop script.")]
        [Category("Behavior")]
        [Localizable(true)]
        [DefaultValue("")]
        public string PreAuditDropScript
        {
            get
            {
                return this.preAuditDropScript;
            }
            set
            {
                SqlAuditENS.Signal(this, "PreAuditDropScript");
                this.preAuditDropScript = value;
            }
        }

        /// <summary>
        /// Gets or sets the Post Audit Drop script.
        /// </summary>
        [Description("Gets or sets the Post Audit Drop script.")]
        [DefaultValue("")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neu" + "tral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [Category("Behavior")]
        [Localizable(true)]
        public string PostAuditDropScript
        {
            get
            {
                return this.postAuditDropScript;
            }
            set
            {
                SqlAuditENS.Signal(this, "PostAuditDropScript");
                this.postAuditDropScript = value;
            }
        }

        /// <summary>
        /// Gets or sets the Index Action.
        /// </summary>
        [Description("Gets or sets the Index Action.")]
        [Category("Behavior")]
        [Localizable(true)]
        [DefaultValue(IndexesAction.IndexesForSourcePrimaryKey)]
        public IndexesAction IndexesAction
        {
            get
            {
                return this.indexesAction;
            }
            set
            {
                SqlAuditENS.Signal(this, "IndexesAction");
                this.indexesAction = value;
            }
        }
    }
}
