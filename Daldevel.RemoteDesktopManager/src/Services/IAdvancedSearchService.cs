/*
 * Declares saved searches: parameters are created with a name and description, edited, checked by
 * name, exported to and imported from a path, and run on an engine to give the matching entries.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAdvancedSearchService : IService
    {
        void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description);
        SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description);
        void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters);
        SearchDescriptor GetDescriptor(ConnectionEngine engine, SearchItemType searchItemType);
        void ImportSearchParameters(ConnectionEngine engine, string path);
        bool IsSearchParametersExists(string name);
        Connection[] Search(ConnectionEngine engine, SearchItemParameters parameters);
    }
}
