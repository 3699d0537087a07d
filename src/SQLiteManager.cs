/*
 * Opens and shares one SQLite connection to the app's database file in the Personal folder, and
 * reads that database's files as raw bytes. GetConnection creates the connection on its first call
 * and reuses it afterwards. GetSqliteFiles returns the main file plus its -shm and -wal
 * companions, keyed by bare file name.
 */
using System;
using System.Collections.Generic;
using SQLite;
using MinnanoMeishi;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(SQLiteManager))]
namespace MinnanoMeishi
{
    public class SQLiteManager
    {
        /// <summary>
        /// Backing field for Instance. The setter can replace it, and the constructor is public, so
        /// any separately created instance keeps its own connection.
        /// </summary>
        private static SQLiteManager instance;

        public static SQLiteManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SQLiteManager();
                }
                return instance;
            }
            set { instance = value; }
        }

        /// <summary>
        /// Created lazily by GetConnection and reused for every later call on this instance.
        /// </summary>
        SQLiteConnection conn { get; set; }

        private const string sqliteFilename = "MinnnanoMeishi.db3";

        public SQLiteManager()
        {
        }

        public SQLiteConnection GetConnection()
        {
            if (conn == null)
            {
                // FullMutex serializes access so one connection can be shared across threads, and
                // DateTime values are stored as ticks.
                conn = new SQLiteConnection(GetSqliteFilePath(),
                    SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: true);
                // A locked database is retried for up to one second before the command fails.
                conn.BusyTimeout = TimeSpan.FromSeconds(1);
                // Write-ahead logging, as on the phone: the -wal and -shm files that GetSqliteFiles
                // sends exist while the connection is open.
                conn.EnableWriteAheadLogging();
            }
            return conn;
        }

        public byte[] GetSqliteFile()
        {
            // ファイルのパス
            var filePath = GetSqliteFilePath();
            // ファイル読み込み
            var fileByte = File.ReadAllBytes(filePath);
            // return
            return fileByte;
        }

        public Dictionary<string,byte[]> GetSqliteFiles()
        {
            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>();
            // File.ReadAllBytes throws if the -shm or -wal file is absent, for example before
            // GetConnection has opened the database.
            foreach( var pair in GetSqliteFilePaths())
            {
                // ファイル読み込み
                var fileByte = File.ReadAllBytes(pair.Value);
                // Keys are bare file names such as "MinnnanoMeishi.db3-wal", not full paths.
                dict.Add(pair.Key, fileByte);
            }
            return dict;
        }


        private string GetSqliteFilePath()
        {
            // データベースファイルのパス
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            return System.IO.Path.Combine(folder, sqliteFilename);
        }

        private Dictionary<string, string> GetSqliteFilePaths()
        {
            Dictionary<string,string> dict = new Dictionary<string, string>();
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            // データベースファイルのパス
            var file = System.IO.Path.Combine(folder, sqliteFilename);
            // This path must match GetSqliteFilePath so that the main file read is the one
            // GetConnection opened. The companion names add SQLite's -shm and -wal suffixes to it.
            dict.Add(sqliteFilename, file);
            // データベースファイルのパス(共有部)
            var fileshm = System.IO.Path.Combine(folder, "MinnnanoMeishi.db3-shm");
            dict.Add("MinnnanoMeishi.db3-shm", fileshm);
            // データベースファイルのパス(WAL部)
            var filewal = System.IO.Path.Combine(folder, "MinnnanoMeishi.db3-wal");
            dict.Add("MinnnanoMeishi.db3-wal", filewal);

            return dict;
        }

        public string GetSqliteFileName()
        {
            return sqliteFilename;
        }

    }
}
