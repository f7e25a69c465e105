using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user's options in three files of the application folder: the options, their extension
    /// and the sensitive ones. Each is loaded on first use and written by its own Save method.
    /// </summary>
    public static class OptionManager
    {
        private static Options options;
        private static OptionsExtension optionExtension;
        private static OptionsSensitive optionSensitive;

        public static Options Options => options ?? (options = Load<Options>(OptionsFileName));

        public static OptionsExtension OptionExtension => optionExtension ?? (optionExtension = Load<OptionsExtension>(OptionExtensionFileName));

        public static OptionsSensitive OptionSensitive => optionSensitive ?? (optionSensitive = Load<OptionsSensitive>(OptionSensitiveFileName));

        private static string OptionsFileName => Path.Combine(FileManager.LocalApplicationDirectory, "Options.xml");

        private static string OptionExtensionFileName => Path.Combine(FileManager.LocalApplicationDirectory, "OptionsExtension.xml");

        private static string OptionSensitiveFileName => Path.Combine(FileManager.LocalApplicationDirectory, "OptionsSensitive.xml");

        public static void SaveOptions()
        {
            SerializationManager.SaveObjectToFile(OptionsFileName, Options);
        }

        public static void SaveOptionExtension()
        {
            SerializationManager.SaveObjectToFile(OptionExtensionFileName, OptionExtension);
        }

        public static void SaveOptionsSensitive()
        {
            SerializationManager.SaveObjectToFile(OptionSensitiveFileName, OptionSensitive);
        }

        /// <summary>
        /// Drops the loaded options, so the next use reads the files again.
        /// </summary>
        public static void Reload()
        {
            options = null;
            optionExtension = null;
            optionSensitive = null;
        }

        private static T Load<T>(string fileName) where T : new()
        {
            if (!File.Exists(fileName))
            {
                return new T();
            }

            return (T)SerializationManager.LoadObjectFromFile(fileName, typeof(T));
        }
    }
}
