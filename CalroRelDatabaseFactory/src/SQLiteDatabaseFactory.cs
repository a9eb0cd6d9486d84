/*
 * Creates a blank SQLite database file and runs a script on it batch by batch, optionally inside
 * one transaction that is rolled back if a batch fails.
 */
using System;
using System.Data.SQLite;

namespace CalroRel.DatabaseFactory
{
    public class SQLiteDatabaseFactory
    {
        public static void RunScript(string script, string fileName, bool inTransaction = false)
        {
            // Done before opening, so the script always runs on an empty database.
            SQLiteConnection.CreateFile(fileName);
            using (SQLiteConnection conn = new SQLiteConnection(string.Format("Data source={0}", fileName)))
            {
                conn.Open();
                SQLiteTransaction sqliteTransaction = null;

                try
                {
                    if (inTransaction)
                        sqliteTransaction = conn.BeginTransaction();

                    // Batches split only on a GO line with CRLF on both sides; a leading or
                    // trailing GO, or LF-only line endings, stays in the SQL text.
                    string[] commands = script.Split(new[] { "\r\nGO\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var command in commands)
                    {
                        if (!string.IsNullOrEmpty(command))
                        {
                            // Without inTransaction the transaction is null and each batch commits
                            // by itself.
                            using (SQLiteCommand cmd = new SQLiteCommand(command, conn, sqliteTransaction))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    if (inTransaction)
                        sqliteTransaction.Commit();
                }
                catch (Exception exception)
                {
                    // Undoes all batches already run in this call.
                    if (inTransaction)
                        sqliteTransaction.Rollback();

                    throw exception;
                }
            }
        }
    }
}
