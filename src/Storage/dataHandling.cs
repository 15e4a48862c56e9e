using System;

namespace Torpeedo.Storage
{
    /// <summary>
    /// Provides native data handling methods for Torpeedo's objects. Such as transferring to an Array.
    /// </summary>
    public static class dataHandling
    {
        /// <summary>
        /// Transfers DataColumns(s) to Array(s).
        /// </summary>
        /// <returns>New array of columns</returns>
        public static string[] dColToArray(System.Data.DataColumn dCol)
        {
            // One element per row of the column's table; an empty table gives an empty array.
            string[] returnArray = new string[dCol.Table.Rows.Count];
            for (int i = 0; i < returnArray.Length; i++)
            {
                // Convert.ToString turns DBNull into an empty string.
                returnArray[i] = Convert.ToString(dCol.Table.Rows[i][dCol]);
            }
            return returnArray;
        }

        /// <summary>
        /// Transfers DataColumns(s) to Array(s).
        /// </summary>
        /// <returns>New array of columns</returns>
        public static int[] dColToArray(System.Data.DataColumn dCol, object Tick)
        {
            int[] returnArray = new int[dCol.Table.Rows.Count];
            for (int i = 0; i < returnArray.Length; i++)
            {
                // Convert.ToInt32 throws InvalidCastException on DBNull, and FormatException on
                // text that is not a number.
                returnArray[i] = Convert.ToInt32(dCol.Table.Rows[i][dCol]);
            }
            return returnArray;
        }
    }
}
