using System;

namespace SqlAudit
{
    // ----- Local Enumerations -----
    /// <summary>
    /// Indexes Action for SQL Audit
    /// </summary>
    public enum IndexesAction
    {
        /// <summary>
        /// No Indexes at all
        /// </summary>
        NoIndexes,

        /// <summary>
        /// Add Indexes for Source Primary Key Columns.
        /// </summary>
        IndexesForSourcePrimaryKey,

        /// <summary>
        /// Add Indexes for variables simulating Source Indexes.
        /// </summary>
        SameIndexesAsSourceTable,
    }

    /// <summary>
    /// Custom Column Data Types
    /// </summary>
    [Serializable]
    public enum CustomColumnDataType
    {
        /// <summary>
        /// BigInt data type
        /// </summary>
        Bigint,

        /// <summary>
        /// Binary data type
        /// </summary>
        Binary,

        /// <summary>
        /// Bit data type
        /// </summary>
        Bit,

        /// <summary>
        /// Char data type
        /// </summary>
        Char,

        /// <summary>
        /// DateTime data type
        /// </summary>
        DateTime,

        /// <summary>
        /// Decimal data type
        /// </summary>
        Decimal,

        /// <summary>
        /// Float data type
        /// </summary>
        Float,

        /// <summary>
        /// Int data type
        /// </summary>
        Int,

        /// <summary>
        /// Money data type
        /// </summary>
        Money,

        /// <summary>
        /// NChar data type
        /// </summary>
        NChar,

        /// <summary>
        /// Numeric data type
        /// </summary>
        Numeric,

        /// <summary>
        /// NVarChar data type
        /// </summary>
        NVarChar,

        /// <summary>
        /// Real data type
        /// </summary>
        Real,

        /// <summary>
        /// SmallDateTime data type
        /// </summary>
        SmallDateTime,

        /// <summary>
        /// SmallInt data type
        /// </summary>
        SmallInt,

        /// <summary>
        /// SmallMoney data type
        /// </summary>
        SmallMoney,

        /// <summary>
        /// TinyInt data type
        /// </summary>
        TinyInt,

        /// <summary>
        /// UniqueIdentifier data type
        /// </summary>
        UniqueIdentifier,

        /// <summary>
        /// VarBinary data type
        /// </summary>
        VarBinary,

        /// <summary>
        /// VarChar data type
        /// </summary>
        VarChar,

        /// <summary>
        /// Xml data type
        /// </summary>
        Xml
    }

    /// <summary>
    /// Generate Action for Sql Audit.
    /// </summary>
    public enum IndexGenerateAction
    {
        /// <summary>
        /// Uses a generic index generator for Audit tables.
        /// </summary>
        Inherited,

        /// <summary>
        /// Indexes for this table will be created.
        /// </summary>
        CreateIndex,

        /// <summary>
        /// Indexes for this table will not be created.
        /// </summary>
        SkipIndex
    }

    /// <summary>
    /// Script Action for Sql Audit.
    /// </summary>
    [Serializable]
    public enum ScriptAction
    {
        /// <summary>
        /// Creates all Audit Tables, Triggers and Views.
        /// </summary>
        CreateAllAuditTablesTriggersAndViews,

        /// <summary>
        /// Drops all Audit Tables, Triggers and Views.
        /// </summary>
        DropAllAuditTablesTriggersAndViews,

        /// <summary>
        /// Creates all Audit Triggers only.
        /// </summary>
        CreateTriggersOnly,

        /// <summary>
        /// Drops all Audit Triggers only.
        /// </summary>
        DropTriggersOnly
    }

    /// <summary>
    /// Combinable bit flags for the extra columns written to each audit row; every value is a
    /// distinct power of two so any subset fits in one int.
    /// </summary>
    [Serializable(), Flags()]
    public enum AuditColumns
    {
        /// <summary>
        /// Zero means no audit columns at all, so test membership with (value &amp; flag) != 0
        /// rather than comparing to None.
        /// </summary>
        None = 0,
        UserSID = 1,
        UserName = 2,
        HostId = 4,
        ApplicationName = 8,
        HostName = 16,
        /// <summary>
        /// The sum of all six flags is 63; the settings default and its DefaultValue attribute both
        /// use that full set.
        /// </summary>
        AuditDateTime = 32
    }

    /// <summary>
    /// Trigger actions (INSERT, UPDATE, DELETE) for Sql Audit.
    /// </summary>
    [Serializable(), Flags()]
    public enum TriggerActions
    {
        /// <summary>
        /// Bit flags combined with |, so Insert | Update | Delete is 7. The type has no zero
        /// member, so an empty selection shows as an unnamed 0.
        /// </summary>
        Insert = 1,
        Update = 2,
        Delete = 4
    }

    /// <summary>
    /// Signals a change in the progress.
    /// </summary>
    public delegate void ProgressChangeDelegate(int value, int maximum);

    /// <summary>
    /// Signals a change in a property.
    /// </summary>
    public delegate void PropertyChangedSignal(object sender, string propertyName);
}
