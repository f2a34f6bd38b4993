/*
 * Describes a data source to sync, loads one from an XML file and writes sync output for it as a
 * CSV file. LoadFromXmlFile returns the concrete DataSource behind the IDataSource interface.
 * WriteOutput reads OutputDirectoryOverride and OutputDirectory from the object it is given, so an
 * override set after loading changes where later output goes.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Dorlavex.Sync.Client
{
    /// <summary>A named value sent with a sync request.</summary>
    public class Parameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>The source to sync and the service to sync it from.</summary>
    public record ServiceSourceConfig(string DataSourceName, string ServicePassword, string ServiceUrl, string ServiceUsername);

    /// <summary>A source to sync and its settings.</summary>
    public interface IDataSource
    {
        string Name { get; }
        string ServiceUrl { get; }
        string ServiceUsername { get; }
        string ServicePassword { get; }
        string LogsDirectory { get; }
        string OutputDirectory { get; }
        List<Parameter> Parameters { get; }
        string OutputDirectoryOverride { get; set; }
        string RunMode { get; set; }
    }

    /// <summary>A data source read from its XML file.</summary>
    public class DataSource : IDataSource
    {
        public string Name { get; set; }
        public string ServiceUrl { get; set; }
        public string ServiceUsername { get; set; }
        public string ServicePassword { get; set; }
        public string LogsDirectory { get; set; }
        public string OutputDirectory { get; set; }
        /// <summary>
        /// Starts as an empty list, so a DataSource made without parameters gives an empty list
        /// rather than null.
        /// </summary>
        public List<Parameter> Parameters { get; set; } = new();
        public string OutputDirectoryOverride { get; set; }
        public string RunMode { get; set; }
    }

    /// <summary>Reads data-source files and writes sync output.</summary>
    public class DataSourceFileIO
    {
        public IDataSource LoadFromXmlFile(string path)
        {
            using var stream = File.OpenRead(path);
            // XmlSerializer expects the root element to match the DataSource type, by default an
            // element named DataSource, and throws InvalidOperationException on a mismatch.
            return (DataSource)new XmlSerializer(typeof(DataSource)).Deserialize(stream);
        }

        public string WriteOutput(IDataSource dataSource, string sourceName, string text)
        {
            // A null or empty override falls back to OutputDirectory: with OutputDirectory "out"
            // and sourceName "orders" the path is out/orders.csv.
            var path = Path.Combine(string.IsNullOrEmpty(dataSource.OutputDirectoryOverride) ? dataSource.OutputDirectory : dataSource.OutputDirectoryOverride, sourceName + ".csv");
            // Creates any missing folders on the path and does nothing if they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
