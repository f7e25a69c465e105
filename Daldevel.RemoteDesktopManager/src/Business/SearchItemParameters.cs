using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An advanced search: the text to find and the fields to look in (every field when none is
    /// chosen). Saved searches keep a name and a description in the options.
    /// </summary>
    [Serializable]
    public class SearchItemParameters
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Text { get; set; }

        public List<SearchItemType> ItemTypes { get; set; } = new List<SearchItemType>();
    }
}
