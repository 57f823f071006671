/*
 * Fetches the task list for the configured client from the central service and handles only
 * table-backup tasks. Each such task first dumps its table to disk. On success the task either
 * posts a slice of the rows through one shared Stream or uploads the dump to blob storage. A
 * failed dump skips that task, and the loop carries on with the rest.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace PelroLio
	{
	public class Program
		{
		/// <summary>
		/// Reads the tasks assigned to this customer from the central service and carries out each once.
		/// </summary>
		public static async Task Main(string[] args)
			{
			using IHost host = Host.CreateDefaultBuilder(args).ConfigureServices(s => s.AddHttpClient()).Build();
			// The default host builder turns args into configuration, so switches like
			// --baseaddress=... set the keys read below.
			IConfiguration settings = host.Services.GetRequiredService<IConfiguration>();
			ConsoleServices services = new() { httpClientFactory = host.Services.GetRequiredService<IHttpClientFactory>() };
			HttpClient httpClient = services.httpClientFactory.CreateClient();
			httpClient.BaseAddress = new Uri(settings["baseaddress"]!);
			string client = settings["client"]!;
			Stream stream = new(client, httpClient);
			// A null response body becomes an empty array, so the run simply ends with no work.
			AssignedTask[] tasks = await httpClient.GetFromJsonAsync<AssignedTask[]>($"api/v1/customers/{client}/tasks") ?? [];
			foreach (AssignedTask assigned in tasks.Where(t => t.type == "3CXDatabaseTableBackup"))
				{
				// The task's details arrive as a JSON string inside the assigned task, so they are
				// parsed a second time.
				var task = JsonSerializer.Deserialize<AssignedTask3CXDatabaseTableBackup>(assigned.task!)!;
				PostgreSqlBackup backup = new(settings["directory"]!, task.table, settings["username"]!, settings["password"]!, settings["server"]!, settings["port"]!, settings["database"]!);
				// A failed dump skips both sinks for this table only.
				if (!backup.BackupTable())
					continue;
				// A sink other than stream or azure leaves the dump on disk and sends nothing.
				if (task.sink == "stream")
					{
					// Absent window fields default to skip 0, take -1 and reading from the start.
					// The counts that ReadAsCSV returns, not the requested ones, go into options.
					var (data, total, skip, take) = backup.ReadAsCSV(task.skip ?? 0, task.take ?? -1, task.readfromstart ?? true);
					await stream.Send(new StreamConfiguration { data = data, type = assigned.type!, date = DateTime.Now, contentType = "text/csv", options = $"table:{task.table},total:{total},skip:{skip},take:{take}" });
					}
				else if (task.sink == "azure")
					await backup.UploadToAzureBlob(task.azurestorageaccountcontainer, task.azurestorageaccount, task.azurestorageaccountsastoken, null, settings["blobservice"]);
				}
			}
		}
	}
