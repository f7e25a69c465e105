namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A copy to the clipboard that an entry offers: which field and its value.
    /// </summary>
    public class ConnectionCustomAction
    {
        public ConnectionCustomAction(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
