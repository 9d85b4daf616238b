using System.Data;

namespace TBLib
{
    // TBDBType: the SQL Server type of a value that TBMakeSQL sends as a parameter
    public enum TBDBType
    {
        nvarchar = SqlDbType.NVarChar
    }//TBDBType
}
