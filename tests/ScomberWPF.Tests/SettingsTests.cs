using System;
using System.Net;
using ScomberWPF.Properties;
using Xunit;

[Collection("api")]
public class SettingsTests
{
    /// <summary>
    /// Saves as the preferences window does; a handler after the program's own cancels the write
    /// to disk, so the test leaves no user settings behind.
    /// </summary>
    [Fact]
    public void saving_with_the_proxy_on_sets_it_only_from_a_host_and_port_that_make_one()
    {
        var s = Settings.Default;
        System.Configuration.SettingsSavingEventHandler keep_off_disk = (sender, e) => e.Cancel = true;
        s.SettingsSaving += keep_off_disk;
        try
        {
            WebRequest.DefaultWebProxy = null;
            s.UseWebProxy = true;
            s.WebProxyHost = "proxy.example";
            s.WebProxyPort = "";
            s.Save();
            Assert.Null(WebRequest.DefaultWebProxy);
            s.WebProxyPort = "8080";
            s.Save();
            Assert.Equal(new Uri("http://proxy.example:8080/"), ((WebProxy)WebRequest.DefaultWebProxy).Address);
        }
        finally
        {
            s.UseWebProxy = false;
            s.WebProxyHost = "";
            s.WebProxyPort = "";
            s.Save();
            s.SettingsSaving -= keep_off_disk;
        }
        Assert.Null(WebRequest.DefaultWebProxy);
    }
}
