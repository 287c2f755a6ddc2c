using System;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data;

internal sealed class Database
{
    #region Member Variables

    private static Database singleton                
                                    = null;

    private SQLiteConnection        connection
                                    = new SQLiteConnection();
    private SQLiteCommand           command
                                    = new SQLiteCommand();

    private SQLiteTransaction       transaction;

    #endregion

    #region Construction And Destruction

    public Database()
    {
    }

    #endregion

    #region Public Function

    /// <summary>
    /// Creates the instance on first call. The constructor stays public, so instances made with new
    /// do not share this connection.
    /// </summary>
    public static Database GetInstance() 
    {
        if (singleton == null) 
        {
            singleton           = new Database();
        }

        return singleton;
    }

    /// <summary>
    /// The database file lives under the data path. Open must run before ExecuteSql, because the
    /// shared command gets its connection here.
    /// </summary>
    public bool Open() 
    {
        string connectionString = string.Format( EncodedStrings.GetString( 1808695211 ), AppContext.GetDataPath());
        connection.ConnectionString
                                = connectionString;

        connection.Open();
        command.Connection      = connection;
        return true;
    }

    public bool Close() 
    {
        command.Dispose();
        connection.Close();
        return true;
    }

    /// <summary>
    /// At most one transaction is open: repeated calls are ignored, and one CommitTransaction ends
    /// it.
    /// </summary>
    public void BeginTransaction() 
    {
        if (transaction == null)
        {
            transaction          = connection.BeginTransaction();
        }
    }

    public void CommitTransaction()
    {
        if( transaction != null )
        {
            transaction.Commit();
            transaction.Dispose();
            transaction          = null;
        }
    }

    /// <summary>
    /// Reuses one command object and overwrites its text on each call.
    /// </summary>
    public bool ExecuteSql( string sql )
    {
        command.CommandText      = sql;
        command.ExecuteNonQuery();

        return true;
    }

    /// <summary>
    /// The caller owns the returned reader and must close it.
    /// </summary>
    public SQLiteDataReader Query( string sql )
    {
        SQLiteCommand queryCommand
                                = new SQLiteCommand( sql, connection );
        SQLiteDataReader dr     = queryCommand.ExecuteReader();
        queryCommand.Dispose();

        return dr;
    }

    public void EnsureSchema()
    {
        ExecuteSql(   
                    EncodedStrings.GetString( 1808695181 )
                );
    }
    #endregion
}
