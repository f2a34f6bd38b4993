using System.Collections.Generic;
using System.Linq;

namespace Dorlavex.Sync.Client.ParametersProvider
{
    /// <summary>Provides the parameters sent with a sync request.</summary>
    public interface IParametersProvider
    {
        List<Parameter> Parameters { get; }
    }

    /// <summary>Provides the parameters of a list.</summary>
    public class ListParametersProvider : IParametersProvider
    {
        public List<Parameter> Parameters { get; set; } = new();
    }

    /// <summary>Provides the parameters of a data-source file.</summary>
    public class DataSourceParametersProvider(IDataSource dataSource) : IParametersProvider
    {
        public List<Parameter> Parameters => dataSource.Parameters;
    }

    /// <summary>Merges providers by ascending key: the first to name a parameter wins.</summary>
    public class CompositeParametersProvider : IParametersProvider
    {
        public SortedDictionary<int, IParametersProvider> ParameterProviders { get; } = new();

        public List<Parameter> Parameters => ParameterProviders.Values
            .SelectMany(provider => provider.Parameters)
            .DistinctBy(parameter => parameter.Name)
            .ToList();
    }
}
