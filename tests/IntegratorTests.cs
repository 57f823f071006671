/*
 * Runs Program.Main end to end against a local HTTP listener acting as the central service, and
 * also tests Stream.Send and ReadAsCSV directly. The listener answers GETs with the given tasks
 * and records every POST for assertions. The ReadAsCSV tests write a dump file by hand and never
 * touch the database.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Azure.Storage.Blobs;
using Xunit;

namespace PelroLio
	{
	/// <summary>
	/// Needs the stand-ins that stubs/setup.sh starts: PostgreSQL with the seed and Azurite.
	/// </summary>
	public class IntegratorTests
		{
		/// <summary>
		/// Creates the container here and is also passed as each upload task's token.
		/// </summary>
		const string SasToken = "sv=2021-08-06&ss=b&srt=sco&sp=rwdlacu&se=2099-01-01T00%3A00%3A00Z&spr=http%2Chttps&sig=e2w%2F8A7vyW0yFFpxUoFUU%2BaZ4xFadhHENIsx%2BDghOlk%3D";
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh directory.
		/// </summary>
		readonly string directory = System.IO.Directory.CreateTempSubdirectory().FullName;

		/// <summary>
		/// Stores the task as a JSON string, matching the second parse in Program.Main.
		/// </summary>
		static AssignedTask Backup(object task) => new() { type = "3CXDatabaseTableBackup", task = JsonSerializer.Serialize(task) };

		/// <summary>
		/// A central service on a free local port: answers the tasks and records each post's query and body.
		/// </summary>
		static (string, List<string>) Central(HttpStatusCode status, params AssignedTask[] tasks)
			{
			// Port 0 lets the OS choose a free port, which is released at once so HttpListener can
			// bind it.
			TcpListener free = new(IPAddress.Loopback, 0);
			free.Start();
			string url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
			free.Stop();
			HttpListener listener = new();
			listener.Prefixes.Add(url);
			listener.Start();
			List<string> posts = new();
			_ = Task.Run(async () =>
				{
				while (true)
					{
					HttpListenerContext context = await listener.GetContextAsync();
					if (context.Request.HttpMethod == "POST")
						{
						// Query, newline, then body: the shape the StartsWith and EndsWith checks
						// expect.
						posts.Add(Uri.UnescapeDataString(context.Request.Url!.Query) + "\n" + new StreamReader(context.Request.InputStream).ReadToEnd());
						context.Response.StatusCode = (int)status;
						}
					else
						await JsonSerializer.SerializeAsync(context.Response.OutputStream, tasks);
					context.Response.Close();
					}
				});
			return (url, posts);
			}

		// The password holds URI characters and the directory is not the working directory, so a
		// dump that is not escaped or not written under the directory sends nothing.
		[Fact]
		public async Task StartSendsEachTablesRowsAndSkipsTheMissingTable()
			{
			// The voicemails table is absent from the seeded database, so its dump fails and only
			// two posts arrive.
			var (url, posts) = Central(HttpStatusCode.OK,
				Backup(new { table = "extensions", sink = "stream" }),
				Backup(new { table = "voicemails", sink = "stream" }),
				Backup(new { table = "calls", take = 13, readfromstart = false, sink = "stream" }));
			// Client, server, port and the other keys come from the host's remaining configuration
			// sources.
			await Program.Main([$"--baseaddress={url}", $"--directory={directory}", "--password=p@ss:w/rd"]);
			Assert.Equal(2, posts.Count);
			Assert.StartsWith("?type=3CXDatabaseTableBackup&source=", posts[0]);
			// Total and take count dump lines, not rows: extensions reports 43 while the body
			// holds three rows.
			Assert.EndsWith("&options=table:extensions,total:43,skip:0,take:43\n1\t100\tAna\tSilva\n2\t101\tBen\tOkoro\n3\t102\tChen\tLi", posts[0]);
			// Reading from the end with take 13 over 46 lines gives skip 46 - 13 = 33.
			Assert.EndsWith("&options=table:calls,total:46,skip:33,take:13\n5\t101\t5550105\t12\n6\t102\t5550106\t240", posts[1]);
			}

		[Fact]
		public async Task StartUploadsEachTablesDumpToItsOwnBlob()
			{
			// A GUID in the name keeps this run's blobs apart, so the count of two covers only
			// these uploads.
			BlobContainerClient container = new(new Uri($"http://127.0.0.1:10000/devstoreaccount1/t{Guid.NewGuid():N}?{SasToken}"));
			await container.CreateAsync();
			var (url, _) = Central(HttpStatusCode.OK,
				Backup(new { table = "extensions", sink = "azure", azurestorageaccount = "devstoreaccount1", azurestorageaccountcontainer = container.Name, azurestorageaccountsastoken = SasToken }),
				Backup(new { table = "calls", sink = "azure", azurestorageaccount = "devstoreaccount1", azurestorageaccountcontainer = container.Name, azurestorageaccountsastoken = SasToken }));
			await Program.Main([$"--baseaddress={url}", $"--directory={directory}"]);
			List<string> blobs = new();
			await foreach (var blob in container.GetBlobsAsync())
				blobs.Add(blob.Name + "\n" + (await container.GetBlobClient(blob.Name).DownloadContentAsync()).Value.Content);
			Assert.Equal(2, blobs.Count);
			// Blobs hold the raw dump, with its COPY line and \. terminator.
			Assert.Contains(blobs, b => b.Contains("COPY public.extensions") && b.Contains("3\t102\tChen\tLi\n\\."));
			Assert.Contains(blobs, b => b.Contains("COPY public.calls") && b.Contains("6\t102\t5550106\t240\n\\."));
			}

		[Theory]
		[InlineData(HttpStatusCode.OK, true)]
		[InlineData(HttpStatusCode.InternalServerError, false)]
		public async Task SendTellsAFailedPostFromASentOne(HttpStatusCode status, bool sent)
			{
			var (url, _) = Central(status);
			Stream stream = new("demo", new HttpClient { BaseAddress = new Uri(url) });
			Assert.Equal(sent, await stream.Send(new StreamConfiguration { data = "1", type = "t", contentType = "text/csv", options = "o" }));
			}

		// A dump of 50001 numbered lines: over the 50000 cut.
		[Theory]
		[InlineData(0, -1, true, 0, 50000, "1", "50000")]
		[InlineData(2, 3, true, 2, 3, "3", "5")]
		[InlineData(2, 3, false, 49998, 3, "49999", "50001")]
		[InlineData(2, 60000, false, 0, 60000, "1", "50001")]
		public void ReadAsCSVWindows(int skip, int take, bool fromStart, int usedSkip, int usedTake, string first, string last)
			{
			// Writing the dump file by hand lets ReadAsCSV run without a backup, so the connection
			// values can be empty.
			File.WriteAllLines(Path.Combine(directory, "backup_t.sql"), Enumerable.Range(1, 50001).Select(n => n.ToString()));
			var (content, total, skipped, taken) = new PostgreSqlBackup(directory, "t", "", "", "", "", "").ReadAsCSV(skip, take, fromStart);
			string[] lines = content.Split('\n');
			// Take -1 returns only 50000 of 50001 lines. From the end, skip 2 take 3 reports 50001
			// - 3 = 49998, and take 60000 returns the whole file from skip 0.
			Assert.Equal((50001, usedSkip, usedTake, first, last), (total, skipped, taken, lines[0], lines[^1]));
			}

		// A row that holds a comment mark or a statement word keeps all its text and its own line.
		[Fact]
		public void ReadAsCSVKeepsRowsThatHoldDashesOrStatementWords()
			{
			File.WriteAllLines(Path.Combine(directory, "backup_t.sql"), ["--", "SET a = 0;", "COPY public.t (id, note) FROM stdin;", "1\tsee -- below", "2\tRESET PIN", "3\t--", "\\.", ""]);
			// Lines before COPY, the \. terminator and the empty last line are dropped, and the
			// rows are joined by \n with no trailing newline.
			Assert.Equal("1\tsee -- below\n2\tRESET PIN\n3\t--", new PostgreSqlBackup(directory, "t", "", "", "", "", "").ReadAsCSV().Item1);
			}
		}
	}
