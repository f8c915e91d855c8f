namespace DBCustomAction.My
{
    /// <summary>
    /// The class library's My.Application.
    /// </summary>
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ApplicationBase
    {
    }

    /// <summary>
    /// My.Settings: the installer's settings.
    /// </summary>
    [global::Microsoft.VisualBasic.HideModuleName()]
    internal static class MySettingsProperty
    {
        internal static MySettings Settings
        {
            get { return MySettings.Default; }
        }
    }
}
