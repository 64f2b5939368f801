using System;

namespace Datadog.VisualStudio.Core.StaticAnalysis
{
	/// <summary>
	/// Represents an instance of the Static Analyzer Server
	/// </summary>
	public interface IStaticAnalyzerServer
	{
		string Path { get; set; }

		/// <summary>
		/// Null when no port is assigned.
		/// </summary>
		int? Port { get; set; }

		bool IsOwned { get; }

		Version GetVersion();

		/// <summary>
		/// BinaryExists only reports, while EnsureBinaryExists returns nothing and acts.
		/// </summary>
		bool BinaryExists();

		void EnsureBinaryExists();

		void Start();

		void Stop();
	}
}
