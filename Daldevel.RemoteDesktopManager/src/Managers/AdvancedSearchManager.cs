using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Saved searches, kept by name in the options, their export to and import from a file, and
    /// the search of an engine's entries.
    /// </summary>
    public static class AdvancedSearchManager
    {
        private static List<SearchItemParameters> SavedSearches => OptionManager.Options.SavedSearches;

        /// <summary>
        /// Saves the search under the name, in place of a saved search of the same name.
        /// </summary>
        public static void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description)
        {
            searchItemParameters.Name = name;
            searchItemParameters.Description = description;
            Save(searchItemParameters);
            OptionManager.SaveOptions();
        }

        /// <summary>
        /// Puts the new search, with the name and description, in place of the saved one.
        /// </summary>
        public static SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description)
        {
            SavedSearches.RemoveAll(s => s == searchItemParameters || IsNamed(s, searchItemParameters.Name));
            CreateSearchParameters(newSearchItemParameters, name, description);
            return newSearchItemParameters;
        }

        public static void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters)
        {
            SerializationManager.SaveObjectToFile(path, searchItemParameters);
        }

        /// <summary>
        /// The field of the entries the search item type looks in, with the name shown for it.
        /// </summary>
        public static SearchDescriptor GetDescriptor(ConnectionEngine engine, SearchItemType searchItemType)
        {
            Func<Connection, string> getValue;
            switch (searchItemType)
            {
                case SearchItemType.Name:
                    getValue = c => c.Name;
                    break;
                case SearchItemType.Group:
                    getValue = c => c.Group;
                    break;
                case SearchItemType.Host:
                    getValue = c => c.Host;
                    break;
                case SearchItemType.UserName:
                    getValue = c => string.IsNullOrEmpty(c.HostUserName) ? c.Credentials?.UserName : c.HostUserName;
                    break;
                case SearchItemType.Domain:
                    getValue = c => string.IsNullOrEmpty(c.HostDomain) ? c.Credentials?.Domain : c.HostDomain;
                    break;
                case SearchItemType.Description:
                    getValue = c => c.Description;
                    break;
                case SearchItemType.Keywords:
                    getValue = c => c.MetaInformation?.Keywords;
                    break;
                case SearchItemType.ConnectionType:
                    getValue = c => c.ConnectionType.ToString();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(searchItemType));
            }

            return new SearchDescriptor(searchItemType, LocalizationManager.GetEnumText(searchItemType), getValue);
        }

        /// <summary>
        /// Adds the file's searches to the saved ones, each in place of a saved search of the same
        /// name.
        /// </summary>
        public static void ImportSearchParameters(ConnectionEngine engine, string path)
        {
            foreach (var search in (SearchItemParameters[])SerializationManager.LoadObjectFromFile(path, typeof(SearchItemParameters[])))
            {
                Save(search);
            }

            OptionManager.SaveOptions();
        }

        public static bool IsSearchParametersExists(string name)
        {
            return SavedSearches.Any(s => IsNamed(s, name));
        }

        /// <summary>
        /// The engine's entries where one of the chosen fields (every field when none is chosen)
        /// holds the text, ignoring case.
        /// </summary>
        public static Connection[] Search(ConnectionEngine engine, SearchItemParameters parameters)
        {
            var types = parameters.ItemTypes != null && parameters.ItemTypes.Count > 0 ? parameters.ItemTypes : Enum.GetValues(typeof(SearchItemType)).Cast<SearchItemType>().ToList();
            var descriptors = types.Select(t => GetDescriptor(engine, t)).ToArray();
            var text = parameters.Text ?? string.Empty;
            return engine.DataSource.GetConnections().Where(c => descriptors.Any(d => (d.GetValue(c) ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).ToArray();
        }

        private static void Save(SearchItemParameters search)
        {
            SavedSearches.RemoveAll(s => IsNamed(s, search.Name));
            SavedSearches.Add(search);
        }

        private static bool IsNamed(SearchItemParameters search, string name)
        {
            return string.Equals(search.Name, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
