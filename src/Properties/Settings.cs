namespace IxviLin.Properties
{
    /// <summary>
    /// The application settings of the program.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
    }
}
