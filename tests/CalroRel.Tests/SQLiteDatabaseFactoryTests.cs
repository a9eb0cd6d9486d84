/*
 * Checks SQLiteDatabaseFactory.RunScript against a database file. The script's commands are
 * separated by GO lines, and each command is expected to run in order. In transactional mode, a
 * failing command must undo every earlier command in the same script. Each test reads the file
 * back through its own connection.
 */
using System;
using System.Data.SQLite;
using System.IO;
using CalroRel.DatabaseFactory;
using Xunit;

namespace CalroRel.Tests
{
    public class SQLiteDatabaseFactoryTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own Guid-named file
        /// under the temp folder.
        /// </summary>
        readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        /// <summary>
        /// Three commands separated by "\r\nGO\r\n". The last command has no trailing GO, so the
        /// final piece must run as well.
        /// </summary>
        const string Script =
            "CREATE TABLE Client(Id INTEGER PRIMARY KEY, Name TEXT NOT NULL)\r\nGO\r\n" +
            "INSERT INTO Client(Id, Name) VALUES(1, 'Acme')\r\nGO\r\n" +
            "INSERT INTO Client(Id, Name) VALUES(2, 'Globex')";

        static SQLiteConnection Open(string fileName)
        {
            var connection = new SQLiteConnection("Data source=" + fileName);
            connection.Open();
            return connection;
        }

        [Fact]
        public void RunScriptRunsEachCommandIntoANewFile()
        {
            SQLiteDatabaseFactory.RunScript(Script, fileName);

            using (SQLiteConnection connection = Open(fileName))
            using (var command = new SQLiteCommand("SELECT Name FROM Client WHERE Id = @Id", connection))
            {
                command.Parameters.AddWithValue("@Id", 2);
                // ExecuteScalar returns object, so the string is compared through object equality.
                Assert.Equal("Globex", command.ExecuteScalar());
            }
        }

        [Fact]
        public void RunScriptInTransactionRollsBackTheWholeScriptWhenACommandFails()
        {
            // A fourth command inserts into a table that does not exist. That makes the script
            // fail after the CREATE and both INSERTs have already run inside the transaction.
            Assert.Throws<SQLiteException>(() =>
                SQLiteDatabaseFactory.RunScript(Script + "\r\nGO\r\nINSERT INTO Missing VALUES(1)", fileName, true));

            using (SQLiteConnection connection = Open(fileName))
            using (var command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE name = @Name", connection))
            {
                command.Parameters.AddWithValue("@Name", "Client");
                // System.Data.SQLite returns COUNT(*) as a boxed long. A plain 0 would be a boxed
                // int and would not compare equal, which is why 0L is used. A result of 0 means
                // the CREATE TABLE was rolled back.
                Assert.Equal(0L, command.ExecuteScalar());
            }
        }
    }
}
