/*
 * Byte-backed enum of the columns that ISecureFolderStore.GetItems can order by.
 */
namespace AlvoNor.Infrastructure.Types;
public enum ColumnType : byte
{
    Name,
    CreatedDate,
    FileSize
}
