using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Describes a static analysis request used for the static analyzer service.
    /// </summary>
    public class StaticAnalysisRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StaticAnalysisRequest"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file that's being targeted for scanning.</param>
        /// <param name="language">Language</param>
        /// <param name="code">Code to be scanned</param>
        /// <param name="encoding">Encoding type</param>
        /// <param name="configuration">Object contains lists of <see cref="StaticAnalysisRule"/> to querying tree sitter for the language in question.</param>
        /// <param name="rules">List of rules to scan.</param>
        /// <param name="options">Options to configure scanning</param>
        public StaticAnalysisRequest(string fileName, string language, string code, string encoding, string configuration, IList<StaticAnalysisRule> rules, StaticAnalysisRequestOptions options)
        {
            // Code is stored exactly as passed and nothing here encodes it. Callers must supply
            // the already base 64 encoded text that the property documents.
            this.Code = code;
            this.Encoding = encoding;
            this.Language = language;
            // The first five parameters are all strings, so a swapped positional argument still
            // compiles and sends wrong JSON fields. Named arguments avoid this.
            this.FileName = fileName;
            this.Options = options;
            // Rules, Configuration, Code, Encoding and Language are get-only and fixed here. Only
            // FileName and Options can change after construction.
            this.Rules = rules;
            this.Configuration = configuration;
        }

        /// <summary>
        /// Gets the list of rules to scan.
        /// </summary>
        [JsonPropertyName("rules")]
        public IList<StaticAnalysisRule> Rules { get; }

        /// <summary>
        /// Gets json object containing rules to execute scan with Tree Sitter.
        /// </summary>
        [JsonPropertyName("configuration")]
        public string Configuration { get; }

        /// <summary>
        /// Gets a base 64 encoded string of the source code.
        /// </summary>
        [JsonPropertyName("code")]
        public string Code { get; }

        /// <summary>
        /// Gets file encoding.
        /// </summary>
        [JsonPropertyName("file_encoding")]
        public string Encoding { get; }

        /// <summary>
        /// Gets the programming language of the file.
        /// </summary>
        [JsonPropertyName("language")]
        public string Language { get; }

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        [JsonPropertyName("filename")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the request options.
        /// </summary>
        [JsonPropertyName("options")]
        public StaticAnalysisRequestOptions Options { get; set; }
    }
}
