namespace SqlAudit {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Encapsulates an additional custom column that can be added to the auditing table
    /// </summary>
    [Serializable]
    public class CustomAuditColumn {
        private string columnName;
        private int columnSize;
        private int numericPrecision;
        private int numericScale;
        private CustomColumnDataType dataType;
        private string defaultExpression;
        private string expression;

        /// <summary>
        /// Initializes a new instance of the CustomAuditColumn class
        /// </summary>
        public CustomAuditColumn() {
            columnName = "[Column Name]";
            columnSize = 50;
            numericPrecision = -1;
            numericScale = -1;
            defaultExpression = "'My Value'";
            expression = String.Empty;
            dataType = CustomColumnDataType.VarChar;
            // Even a freshly created default column raises a change notice, tagged ".cctor".
            SqlAudit.SqlAuditENS.Signal(this, ".cctor");
        }

        /// <summary>
        /// Initializes a new instance of the CustomAuditColumn class
        /// </summary>
        /// <param name="columnName">A SQL Server unique column identifier</param>
        /// <param name="dataType">The data type of the column</param>
        /// <param name="expression">Value injected into the column created with every trigger firing</param>
        public CustomAuditColumn(string columnName, CustomColumnDataType dataType, string expression)
            : this(columnName, dataType, -1, -1, -1, expression, String.Empty) {

        }

        /// <summary>
        /// Initializes a new instance of the CustomAuditColumn class
        /// </summary>
        /// <param name="columnName">A SQL Server unique column identifier</param>
        /// <param name="dataType">The data type of the column</param>
        /// <param name="columnSize">The column size in bytes</param>
        /// <param name="expression">Value injected into the column created with every trigger firing</param>
        public CustomAuditColumn(string columnName, CustomColumnDataType dataType, int columnSize, string expression)
            : this(columnName, dataType, columnSize, -1, -1, expression, String.Empty) {
        }

        /// <summary>
        /// Initializes a new instance of the CustomAuditColumn class
        /// </summary>
        /// <param name="columnName">A SQL Server unique column identifier</param>
        /// <param name="dataType">The data type of the column</param>
        /// <param name="columnSize">The column size in bytes</param>
        /// <param name="expression">Value injected into the column created with every trigger firing</param>
        /// <param name="defaultExpression">The default value of the column - to use this property the Expression property has to be set to String.Empty</param>
        public CustomAuditColumn(string columnName, CustomColumnDataType dataType, int columnSize, string expression, string defaultExpression)
            : this(columnName, dataType, columnSize, -1, -1, expression, defaultExpression) {
        }

        /// <summary>
        /// Initializes a new instance of the CustomAuditColumn class
        /// </summary>
        /// <param name="columnName">A SQL Server unique column identifier</param>
        /// <param name="dataType">The data type of the column</param>
        /// <param name="columnSize">The column size in bytes</param>
        /// <param name="numericPrecision">The total digits stored for decimal and numeric data types</param>
        /// <param name="numericScale">The digits stored after the decimal point for decimal or numric data types</param>
        /// <param name="expression">Value injected into the column created with every trigger firing</param>
        /// <param name="defaultExpression">The default value of the column</param>
        public CustomAuditColumn(string columnName, CustomColumnDataType dataType, int columnSize, int numericPrecision, int numericScale, string expression, string defaultExpression) {
            this.columnName = columnName;

            // Size is kept only for Binary, Char, NChar, NVarChar, VarBinary and VarChar; any other
            // type stores -1, meaning no size.
            if ((dataType == CustomColumnDataType.Binary) ||
                (dataType == CustomColumnDataType.Char) ||
                (dataType == CustomColumnDataType.NChar) ||
                (dataType == CustomColumnDataType.NVarChar) ||
                (dataType == CustomColumnDataType.VarBinary) ||
                (dataType == CustomColumnDataType.VarChar)) {
                this.columnSize = columnSize;
            }
            else {
                this.columnSize = -1;
            }

            // Precision and scale are kept only for Decimal and Numeric; other types store -1 for
            // both.
            if ((dataType == CustomColumnDataType.Decimal) ||
                (dataType == CustomColumnDataType.Numeric)) {
                this.numericPrecision = numericPrecision;
                this.numericScale = numericScale;
            }
            else {
                this.numericPrecision = -1;
                this.numericScale = -1;
            }

            this.dataType = dataType;
            this.expression = expression;

            // Expression and default are mutually exclusive, except that a null value passes the
            // String.Empty test. The throw comes after expression and type are stored, so the
            // object is left half-built.
            if ((expression != String.Empty) && (defaultExpression != String.Empty)) {
                throw new InvalidOperationException("Cannot set either Expression and DefaultExpression values.");
            }

            this.defaultExpression = defaultExpression;
        }

        /// <summary>
        /// Gets or sets the data type of the column
        /// </summary>
        public CustomColumnDataType DataType {
            get {
                return dataType;
            }
            set {
                // One DataType assignment can raise several notices, because the ColumnSize and
                // NumericScale setters below signal again.
                SqlAudit.SqlAuditENS.Signal(this, "DataType");
                dataType = value;

                // The sized types of the constructor, and Xml as well. A Xml column made through
                // the constructor has size -1, but setting DataType to Xml gives it 50.
                if ((dataType == CustomColumnDataType.Binary) ||
                    (dataType == CustomColumnDataType.Char) ||
                    (dataType == CustomColumnDataType.NChar) ||
                    (dataType == CustomColumnDataType.NVarChar) ||
                    (dataType == CustomColumnDataType.VarBinary) ||
                    (dataType == CustomColumnDataType.VarChar) ||
                    (dataType == CustomColumnDataType.Xml)) {
                    // An existing size is kept when switching between sized types; only -1 is
                    // replaced with the default of 50.
                    if (this.ColumnSize == -1) {
                        this.ColumnSize = 50;
                    }
                }
                else {
                    this.ColumnSize = -1;
                }

                if ((dataType == CustomColumnDataType.Decimal) ||
                    (dataType == CustomColumnDataType.Numeric)) {
                    // Precision writes the field directly, so unlike scale it raises no notice of
                    // its own. For example, switching VarChar to Decimal gives precision 18, scale
                    // 0 and size -1.
                    if (numericPrecision == -1) {
                        numericPrecision = 18;
                    }
                }
                else {
                    numericPrecision = -1;
                }

                if ((dataType == CustomColumnDataType.Decimal) ||
                    (dataType == CustomColumnDataType.Numeric)) {
                    if (numericScale == -1) {
                        this.NumericScale = 0;
                    }
                }
                else {
                    this.NumericScale = -1;
                }
            }
        }

        /// <summary>
        /// Gets or sets the column name
        /// </summary>
        [DefaultValue("")]
        public string ColumnName {
            get {
                return columnName;
            }
            set {
                SqlAudit.SqlAuditENS.Signal(this, "ColumnName");
                // A null value throws NullReferenceException at Trim. The name is trimmed before
                // being passed to EnclosedName.
                columnName = SqlAuditUtilities.EnclosedName(value.Trim());
            }
        }

        /// <summary>
        /// Gets or sets the size of the column
        /// </summary>
        [DefaultValue(-1)]
        public int ColumnSize {
            get {
                return columnSize;
            }
            set {
                SqlAudit.SqlAuditENS.Signal(this, "ColumnSize");
                columnSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the decimal and numeric data type precision
        /// </summary>
        [DefaultValue(-1)]
        public int NumericPrecision {
            get {
                return numericPrecision;
            }
            set {
                SqlAudit.SqlAuditENS.Signal(this, "NumericPrecision");
                numericPrecision = value;
            }
        }

        /// <summary>
        /// Gets or sets the decimal and numeric data type scale
        /// </summary>
        [DefaultValue(-1)]
        public int NumericScale {
            get {
                return numericScale;
            }
            set {
                SqlAudit.SqlAuditENS.Signal(this, "NumericScale");
                numericScale = value;
            }
        }

        /// <summary>
        /// Gets or sets the value inserted into the audit table every trigger firing. 
        /// To use this property the DefaultValue property must be set to String.Empty
        /// </summary>
        [DefaultValue("")]
        public string Expression {
            get {
                return expression;
            }
            set {
                SqlAudit.SqlAuditENS.Signal(this, "Expression");
                // A null value throws here. No check against DefaultExpression is made, so both
                // can end up set.
                expression = value.Trim();
            }
        }

        /// <summary>
        /// Gets or sets the default value set when one is not explicitly specified during a trigger action
        /// </summary>
        [DefaultValue("N'My Value'")]
        public string DefaultExpression {
            get {
                return this.defaultExpression;
            }
            set {
                SqlAudit.SqlAuditENS.Signal(this, "DefaultExpression");
                defaultExpression = value.Trim();
            }
        }

        /// <summary>
        /// Gets a new instance of CustomAuditColumn with the same property settings as the source CustomAuditColumn instance
        /// </summary>
        public CustomAuditColumn Copy() {
            // Built with the three-argument constructor, which passes an empty default so the
            // exclusivity check cannot throw. The remaining fields are then written directly,
            // raising no notices.
            CustomAuditColumn newObject = new CustomAuditColumn(this.columnName, this.dataType, this.expression);
            newObject.columnSize = this.columnSize;
            newObject.defaultExpression = this.defaultExpression;
            newObject.numericPrecision = this.numericPrecision;
            newObject.numericScale = this.numericScale;
            return newObject;
        }
    }
}
