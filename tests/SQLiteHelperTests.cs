/*
 * Tests `SQLiteHelper` against an in-memory SQLite database. The constructor opens the connection
 * and creates a `Device` table with two text columns and an integer column. xUnit builds a new
 * instance for every test and disposes it afterwards, so each test starts with an empty table.
 * Every helper call goes through the one command bound to that connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using SQLiteLib;
using Xunit;

namespace Tests
{
    public class SQLiteHelperTests : IDisposable
    {
        /// <summary>
        /// A ":memory:" database exists only while this connection stays open, so closing it in
        /// `Dispose` discards all rows.
        /// </summary>
        readonly SQLiteConnection connection = new SQLiteConnection("data source=:memory:");
        readonly SQLiteCommand cmd = new SQLiteCommand();
        readonly SQLiteHelper help;

        public SQLiteHelperTests()
        {
            // The command must be bound to the connection and the connection opened before the
            // helper can create the table.
            cmd.Connection = connection;
            connection.Open();
            help = new SQLiteHelper(cmd);
            help.CreateTable("Device", new List<string>() { "DeviceType", "Version", "Size" }, new List<ColType>() { ColType.Text, ColType.Text, ColType.Integer });
        }

        public void Dispose()
        {
            connection.Close();
        }

        /// <summary>
        /// `Size` is left out, so `Insert` must accept rows that give only some of the columns.
        /// </summary>
        static Dictionary<string, object> Row(string deviceType, string version)
        {
            return new Dictionary<string, object>() { { "DeviceType", deviceType }, { "Version", version } };
        }

        [Fact]
        public void TableIsCreatedTestedAndDropped()
        {
            Assert.True(help.Exists("Device"));
            Assert.True(help.Exists("Device", "Size"));
            Assert.False(help.Exists("Device", "Colour"));
            // "Type" is the tail of "DeviceType", so this checks that a partial column name is not
            // reported as a column.
            Assert.False(help.Exists("Device", "Type"));
            // With zero columns there is nothing to create, so the call reports false and no table
            // appears.
            Assert.False(help.CreateTable("Empty", new List<string>(), new List<ColType>()));
            Assert.False(help.Exists("Empty"));

            Assert.True(help.DropTable("Device"));
            Assert.False(help.Exists("Device"));
        }

        [Fact]
        public void RowsAreInsertedUpdatedAndSelected()
        {
            Assert.True(help.Insert("Device", Row("iPhone8,1", "9.3.5")));
            Assert.True(help.Insert("Device", Row("iPhone9,1", "10.3.3")));
            Assert.True(help.IsContented("Device", "DeviceType", "iPhone8,1"));
            Assert.False(help.IsContented("Device", "DeviceType", "iPad6,3"));
            Assert.False(help.IsContented("Device", null, null));

            Assert.True(help.Update("Device", new Dictionary<string, object>() { { "Version", "10.3.3" } }, "DeviceType", "iPhone8,1"));
            // After the first update both rows hold 10.3.3, so this one matches two rows; the test
            // expects false here, yet the select below still sees 11.0.
            Assert.False(help.Update("Device", new Dictionary<string, object>() { { "Version", "11.0" } }, "Version", "10.3.3"));

            var rows = help.Select("select * from Device order by DeviceType");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("11.0", rows.Rows[0]["Version"]);
        }

        [Fact]
        public void InsertOrUpdateInsertsAMissingRowAndUpdatesAnExistingOne()
        {
            // The first call finds no iPhone8,1 row and inserts one; the second finds it and
            // updates it, leaving a single row with 10.3.3.
            Assert.True(help.InsertOrUpdate("Device", new Dictionary<string, object>() { { "Version", "9.3.5" } }, "DeviceType", "iPhone8,1"));
            Assert.True(help.InsertOrUpdate("Device", new Dictionary<string, object>() { { "Version", "10.3.3" } }, "DeviceType", "iPhone8,1"));

            // A null column and value count every row in the table.
            Assert.Equal(1, help.GetRowsByCount("Device", null, null));
            Assert.Equal(1, help.GetRowsByCount("Device", "Version", "10.3.3"));
        }

        [Fact]
        public void DeleteRemovesMatchingRowsOrAllWithoutAColumn()
        {
            help.Insert("Device", Row("iPhone8,1", "9.3.5"));
            help.Insert("Device", Row("iPhone9,1", "9.3.5"));
            help.Insert("Device", Row("iPad6,3", "10.3.3"));

            // Both 9.3.5 rows go, leaving only the iPad6,3 row; the null column on the later call
            // removes everything.
            help.Delete("Device", "Version", "9.3.5");
            Assert.Equal(1, help.GetRowsByCount("Device", null, null));

            help.Delete("Device", null, null);
            Assert.Equal(0, help.GetRowsByCount("Device", null, null));
        }
    }
}
