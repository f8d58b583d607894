using System;

namespace SqlAudit
{
    /// <summary>
    /// Helpers shared by the Sql Audit script generator.
    /// </summary>
    public static class SqlAuditUtilities
    {
        /// <summary>
        /// Encloses a SQL Server name in square brackets; a name already in brackets is returned unchanged.
        /// </summary>
        /// <param name="name">The name to enclose, for example "Orders".</param>
        /// <returns>The enclosed name, for example "[Orders]".</returns>
        public static string EnclosedName(string name)
        {
            if (name.StartsWith("[") && name.EndsWith("]"))
            {
                return name;
            }
            return string.Format("[{0}]", name);
        }
    }
}
