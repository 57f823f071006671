/*
 * Declares the plain data shapes the integrator works with. Phone extensions, queues with their
 * members, and active calls with their steps are gathered into a PhoneDataStream snapshot.
 * StreamConfiguration holds what Stream.Send posts. AssignedTask and the two task classes describe
 * work to run, such as a CDR stream offset or a table backup with a read window and a sink.
 */
using System;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Configuration;



using Azure.Storage.Blobs;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using static System.Net.Mime.MediaTypeNames;
using System.Buffers.Text;

namespace PelroLio
    {
	/// <summary>
	/// Holds only a nullable IHttpClientFactory field, which stays null until a caller assigns it.
	/// </summary>
	public class ConsoleServices
		{
		public ConsoleServices()
			{
			}

		public IHttpClientFactory? httpClientFactory;
		}

	public class PhoneQueue
		{
		public int id { get; set; }
		public string? name { get; set; }
		public string? number { get; set; }
		public int calls_waititng { get; set; }
		public int calls_missed { get; set; }
		public int calls_answered { get; set; }
		public PhoneQueueMember[]? members { get; set; }
		}
	public class PhoneQueueMember
		{
		public int id { get; set; }
		public string? extension { get; set; }
		public string? status { get; set; }
		public string? enabled { get; set; }
		public bool registered { get; set; }
		}

	public class PhoneExtension
		{ 
		public int id { get; set; }
		public string? number { get; set; }
		public string? first_name { get; set; }
		public string? last_name { get; set; }
		public string? status { get; set; }
		public bool enabled { get; set; }
		public string? profile { get; set; }
		public string? email_address { get; set; }
		public bool  registered { get; set; }
		}
	public class PhoneDataStream
	{
		public DateTime date { get; set; }

		/// <summary>
		/// host and activecalls have internal setters, so only code in this assembly can fill them.
		/// </summary>
		public string host { get; internal set; }
		public PhoneExtension[]? extensions { get; set; }
		public PhoneQueue[]? queues { get; set; }
		public PhoneActiveConnection[]? activecalls { get; internal set; }
	}

	public class PhoneActiveConnection
		{
		public int id { get; set; }
		public PhoneActiveConnectionStep[]? steps { get; set; }
		}
	public class PhoneActiveConnectionStep
		{
		public int id { get; set; }
		public bool inbound { get; set; }
		public bool outbound { get; set; }
		public string? status { get; set; }
		/// <summary>
		/// A step's extension reuses the PhoneQueueMember shape rather than PhoneExtension.
		/// </summary>
		public PhoneQueueMember? extension { get; set; }
		public string? external_party { get; internal set; }
		public DateTime last_change_status { get; internal set; }
		public string? dialed_number { get; internal set; }
		}
	public class StreamConfiguration
		{ 
		/// <summary>
		/// Stream.Send sends data as the body with contentType, puts type and options in the query
		/// string, and sends date as the X-Date header.
		/// </summary>
		public string? data { get; set; }
		public string type { get; set; }
		public string version { get; set; }
		public DateTime date { get; set; }
		public string contentType { get; set; }
		public bool cacheRequests { get; set; }
		public string options { get; set; }
		}
	public class AssignedTask
		{
		public string? type { get; set; }
		public string? task { get; set; }
		}
	public class AssignedTask3CXStreamCDR
		{
		public int offset { get; set; }
		public string offsetunit { get; set; }

		}
	public class AssignedTask3CXDatabaseTableBackup
		{
		public string table { get; set; }
		/// <summary>
		/// These mirror ReadAsCSV's skip, take and startFromBeginning. When reading from the end,
		/// ReadAsCSV ignores skip and returns the last take lines.
		/// </summary>
		public int? skip { get; set; }
		public int? take { get; set; }
		public bool? readfromstart { get; set; }
		public string sink { get; set; }
		public string azurestorageaccount { get; set; }
		public string azurestorageaccountcontainer { get; set; }
		public string azurestorageaccountsastoken { get; set; }
		}
	}
