/*
 * Holds SQL Server column type names and a version string as private constants for the partial
 * DatabaseCreator class. Some entries repeat the same type text, such as two BIT and two BIGINT
 * names.
 */
using System.Windows;
using System.Data.SqlClient;

namespace Work_Hub.Services;

public partial class DatabaseCreator
{
    /// <summary>
    /// Same literal that CreateAllTables compares and then stores as the "tables" schema version.
    /// </summary>
    private const string CreateTablesVersion = "n";

    private const string cHRS = "NVARCHAR";
    private const string sints = "SMALLINT";
    private const string ints = "INT";
    private const string flots = "FLOAT";
    private const string datetimes = "DATETIME";
    /*Date Declarations*/
    private const string dts = "DATE";
    private const string dtms = "DATETIME";
    /*Number Declarations*/
    private const string dcml = "DECIMAL(18,2)";
    private const string bts = "BIT";
    private const string bits = "BIT";
    private const string bigints = "BIGINT";
    private const string bints = "BIGINT";
    private const string flts = "FLOAT";
    private const string txts = "NVARCHAR(MAX)";
}
