namespace TaldaDor.Constants
{
    public class Constants
    {
        /// <summary>
        /// Name of the registry database's connection string in the program's configuration.
        /// </summary>
        public const string RegistryConnectionKey = "RegistryConnection";
    }
}
