/*
 * Wraps raw native table and read-cursor pointers in managed classes; each constructor just stores
 * its pointer and neither class frees it.
 */
using VideoOS.Platform.Database.FieldTypes;

namespace VideoOS.Database
{
    internal class MultiTableReadCursor
    {
        unsafe public NmDatabase.NmMultiClient.ImMultiClientTableReadCursor* m_TableReadCursor = null;

        unsafe public MultiTableReadCursor(NmDatabase.NmMultiClient.ImMultiClientTableReadCursor* tableReadCursor)
        {
            m_TableReadCursor = tableReadCursor;
        }
    }

    public class MultiTable : IMultiTable
    {
        /// <summary>
        /// The constructor does not check its argument, so passing null leaves this null.
        /// </summary>
        unsafe public NmDatabase.NmMultiClient.ImMultiClientTable* m_Table = null;

        unsafe public MultiTable(NmDatabase.NmMultiClient.ImMultiClientTable* table)
        {
            m_Table = table;
        }
    }
}
