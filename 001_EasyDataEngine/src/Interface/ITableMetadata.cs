/*
 * Contract for listing tables, reading one table's columns, and mapping column type names to C#
 * type names.
 */
using System.Collections.Generic;

namespace EasyDataEngine.Interface
{
    public interface ITableMetadata
    {
        List<string> GetTableNameList();
        List<TableColumn> GetTableColumns(string tableName);
        string GetCSharpVariableType(string columnType);
    }
}
