/*
 * Runs the generators end to end. Main builds a two-entity configuration in memory and renders
 * four SQL scripts into the folder named by the first argument. It then creates a small SQLite
 * device database, writes one sync log entry and waits for it, and prints a sample GPS response as
 * XML. The folder is created if absent, but a missing argument throws before anything is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AdminService.Models.Gps;
using CalroRel.CodeGeneration;
using CalroRel.CodeGeneration.Templates.Database;
using CalroRel.CodeGeneration.Templates.Database2;
using CalroRel.DatabaseFactory;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            string folder = args[0];
            Directory.CreateDirectory(folder);

            Config config = BuildConfig();
            // Every template gets the same Config instance, and existing files are overwritten.
            File.WriteAllText(Path.Combine(folder, "DatabaseAdmin.sql"), new DatabaseAdmin(config).TransformText());
            File.WriteAllText(Path.Combine(folder, "SyncPatch.sql"), new SyncPatch(config).TransformText());
            File.WriteAllText(Path.Combine(folder, "SyncPatch2.sql"), new SyncPatch2(config).TransformText());
            File.WriteAllText(Path.Combine(folder, "CRUD.sql"), new CRUD(config).TransformText());

            // Creates devices.db in the output folder, holding two devices with their last sync
            // times.
            SQLiteDatabaseFactory.RunScript(
                "CREATE TABLE Device(Id TEXT PRIMARY KEY, LastSyncTime TEXT)\r\nGO\r\n" +
                "INSERT INTO Device VALUES('tablet-7', '2026-12-01 09:30:00')\r\nGO\r\n" +
                "INSERT INTO Device VALUES('phone-3', '2026-12-02 17:05:00')",
                Path.Combine(folder, "devices.db"), true);

            // Wait blocks until the log task finishes. With EnableSyncLog off, it returns at once.
            CustomSync.Utils.SyncLog.AddLog(Guid.NewGuid(), true, "tablet-7", true, "<rows count=\"2\"/>").Wait();

            var gps = new GpsResponseModel
            {
                UserId = Guid.NewGuid(),
                Coordinates = new List<GpsCoordinateModel>
                {
                    new GpsCoordinateModel { BeginTime = new DateTime(2026, 12, 1, 9, 0, 0), EndTime = new DateTime(2026, 12, 1, 9, 5, 0), Latitude = 55.7558, Longitude = 37.6173 },
                    new GpsCoordinateModel { BeginTime = new DateTime(2026, 12, 1, 9, 5, 0), EndTime = new DateTime(2026, 12, 1, 9, 10, 0), Latitude = 55.7601, Longitude = 37.6186 }
                }
            };
            // The serializer writes no trailing newline, so WriteLine ends the output line.
            new XmlSerializer(typeof(GpsResponseModel)).Serialize(Console.Out, gps);
            Console.WriteLine();
        }

        // Columns are "Name SQLTYPE"; a UNIQUEIDENTIFIER other than the key refers to another entity.
        static void AddFields(List<Field> fields, params string[] columns)
        {
            foreach (string column in columns)
            {
                string[] parts = column.Split(' ');
                // Example: "Client UNIQUEIDENTIFIER" gives a Field with SimpleType false, while
                // "Id UNIQUEIDENTIFIER" stays simple because its name is Id. A column without a
                // space throws on parts[1].
                fields.Add(new Field { Name = parts[0], SqlTypeShort = parts[1], SimpleType = parts[0] == "Id" || parts[1] != "UNIQUEIDENTIFIER" });
            }
        }

        /// <summary>
        /// Client has no references. Order is office-dependent, refers to Client, and owns a Goods
        /// section whose Ref points back to it. No sync filters are set, so every filter stays
        /// empty.
        /// </summary>
        static Config BuildConfig()
        {
            var config = new Config();
            config.ConfigVersion.Name = "Shop";
            config.ConfigVersion.Version = "1.2.0";
            // This mask matches client versions such as 1.2.7.
            config.ConfigVersion.VersionMasked = "1.2.%";

            var client = new Entity { Schema = "Catalog", Name = "Client", KeyField = "Id" };
            AddFields(client.Fields, "Id UNIQUEIDENTIFIER", "Description VARCHAR(100)", "Comment NTEXT");
            config.Entities.Add(client);

            var order = new Entity { Schema = "Document", Name = "Order", KeyField = "Id", OfficeDepended = true };
            AddFields(order.Fields, "Id UNIQUEIDENTIFIER", "Number VARCHAR(20)", "Client UNIQUEIDENTIFIER");
            var goods = new TabularSection { Name = "Goods", KeyField = "Id" };
            AddFields(goods.Fields, "Id UNIQUEIDENTIFIER", "Ref UNIQUEIDENTIFIER", "LineNumber INT", "Sku VARCHAR(50)", "Amount DECIMAL(10,2)");
            order.TabularSections.Add(goods);
            config.Entities.Add(order);
            return config;
        }
    }
}
