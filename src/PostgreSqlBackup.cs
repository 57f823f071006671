using System.IO;
using System.Diagnostics;
using Azure.Storage.Blobs;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace PelroLio
{
    class PostgreSqlBackup
    {
        private string Directory;
        private string BackupFile;
        private string Table;
        private string Username;
        private string Password;
        private string Server;
        private string Port;
        private string Database;
        public PostgreSqlBackup(string directory, string table, string username, string password, string server, string port, string database)
        {
            Username = username;
            Password = password;
            Server = server;
            Port = port;
            Database = database;
            Directory = directory;
            Table = table;
            BackupFile = "backup_" + Table + ".sql";
        }
        /// <summary>
        /// Returns true only when pg_dump exits with code 0. A start failure is printed and returns
        /// false.
        /// </summary>
        public bool BackupTable()
        {
            string cmd;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                cmd = "/usr/lib/postgresql/11/bin/pg_dump";
            else
                cmd = "C:\\Program Files\\3CX Phone System\\Bin\\pgsql\\bin\\pg_dump.exe";

            BackupFile = "backup_" + Table + ".sql";

            using Process backupProcess = new Process();
            try
            {
                backupProcess.StartInfo.FileName = cmd;
                // Credentials are escaped for the connection URI, so characters such as @ or : stay in them.
                backupProcess.StartInfo.ArgumentList.Add($"--dbname=postgresql://{Uri.EscapeDataString(Username)}:{Uri.EscapeDataString(Password)}@{Server}:{Port}/{Database}");
                backupProcess.StartInfo.ArgumentList.Add("-v");
                // The dump holds data only, with no schema, for the single table passed to -t.
                backupProcess.StartInfo.ArgumentList.Add("-a");
                backupProcess.StartInfo.ArgumentList.Add("-t");
                backupProcess.StartInfo.ArgumentList.Add(Table);
                backupProcess.StartInfo.ArgumentList.Add("-f");
                // The dump is written under Directory, where ReadAsCSV and UploadToAzureBlob read it.
                backupProcess.StartInfo.ArgumentList.Add(Path.Combine(Directory, BackupFile));
                backupProcess.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                backupProcess.Start();
                backupProcess.WaitForExit();// Waits here for the process to exit.

            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.ToString());
                return false;
            }
            if (backupProcess.ExitCode == 0) return true; else return false;

        }

        /// <summary>
        /// Returns the cleaned text with the file's total line count and the skip and take actually
        /// used. Unless a take is given, files over 50000 lines are cut to 50000.
        /// </summary>
        public (string,int ,int,int) ReadAsCSV(int skip=0, int take=-1, bool startFromBeginning = true)
        {
            int max = 50000;
            // The file is counted here and read again below, so it is opened twice per call.
            int total = System.IO.File.ReadLines(Path.Combine(Directory, BackupFile)).Count();
            if (total >max && take==-1)
            {
                take = max;
                
            }
            if (startFromBeginning)
            {
                if (take == -1) take = total;
            }
            else
            {
                if (take == -1)
                {
                    skip = 0;
                    take = total;
                }
                else
                {
                    // Reading from the end ignores the given skip and returns the last take lines,
                    // e.g. total 1200, take 200 gives skip 1000. A take larger than total gives skip 0.
                    skip= Math.Max(0, total - take);
                }
            }
            var data = System.IO.File.ReadLines(Path.Combine(Directory, BackupFile)).Skip(skip).Take(take);
            string content = RemoveEmptyLines(string.Join("\n", data));
            return (content,total,skip,take);
        }
        private string RemoveEmptyLines(string lines)
        {
            // Drops blank lines, comment lines, SET, COPY and SELECT statements and the data
            // terminator line and pg_dump's \restrict and \unrestrict lines, all anchored once at the start of
            // the line so rows that hold such text stay, and stray carriage returns; the rest is the row data.
            return Regex.Replace(lines, @"^(\s*$\n|--[^\S\t\n\r].*$\n|--$\n|(SET|COPY|SELECT)[^\S\t\n\r].*$\n|\\\.$\n|\\(un)?restrict[^\S\t\n\r].*$\n?)|\r", string.Empty, RegexOptions.Multiline).TrimEnd();
        }
        public async Task UploadToAzureBlob(string container = "stream", string storageaccount = "examplestorageaccount", string sastoken = "<SAS_TOKEN>", string? blob = null, string? blobservice = null)
        {
            // Without a blob name the upload goes under tmp/ with the table and the current Unix time
            // in seconds, so two tables uploaded in the same second keep their own names.
            if (blob == null) blob = "tmp/unknown_" + Table + "_" + new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds().ToString();
            Uri storage = new Uri($"{blobservice ?? $"https://{storageaccount}.blob.core.windows.net"}/{container}?{sastoken}");
            BlobContainerClient Client = new BlobContainerClient(storage);
            BlobClient Blob = Client.GetBlobClient(blob);
            using FileStream sourceStream = File.OpenRead(Path.Combine(Directory, BackupFile));
            // The true argument overwrites any existing blob with the same name.
            await Blob.UploadAsync(sourceStream, true);
            sourceStream.Close();
        }
    }
}
