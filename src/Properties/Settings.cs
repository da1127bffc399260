/*
 * Holds the program's persisted settings: OAuth consumer and access credentials, two database
 * connection strings, the API root, proxy options, four crawl intervals and a send-on-Enter
 * switch. All of them are reached through one synchronized shared instance. Each property reads or
 * writes the base class's string-keyed store, which the settings provider fills from the declared
 * defaults and any saved user values. Saving runs a handler that first turns the proxy settings
 * into the process-wide default web proxy, so proxy changes take effect once Save is called.
 */
namespace ScomberWPF.Properties {
    
    
    /// <summary>
    /// User-scoped properties carry setters and are written back per user when saved.
    /// Application-scoped ones have only getters, so their values come from the defaults or the
    /// application's configuration file.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single instance so that reads, writes and Save from several
        /// threads lock around the shared store. Every caller of Default gets this same wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Signature reads this for oauth_consumer_key each time it is constructed. The indexer key
        /// must match the setting's name exactly, or the lookup fails with a not-found exception
        /// instead of returning a value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CONSUMER_KEY")]
        public string ConsumerKey {
            get {
                return ((string)(this["ConsumerKey"]));
            }
            set {
                this["ConsumerKey"] = value;
            }
        }
        
        /// <summary>
        /// Forms the first half of the HMAC-SHA1 key, joined by '&amp;' to AccessTokenSecret when a
        /// request is signed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CONSUMER_SECRET")]
        public string ConsumerSecret {
            get {
                return ((string)(this["ConsumerSecret"]));
            }
            set {
                this["ConsumerSecret"] = value;
            }
        }
        
        /// <summary>
        /// Signature adds an oauth_token entry only when this text is not empty, so with the
        /// default no token is signed or sent.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AccessToken {
            get {
                return ((string)(this["AccessToken"]));
            }
            set {
                this["AccessToken"] = value;
            }
        }
        
        /// <summary>
        /// Second half of the signing key. A consumer secret "abc" with this setting at its empty
        /// default gives the key text "abc&amp;".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AccessTokenSecret {
            get {
                return ((string)(this["AccessTokenSecret"]));
            }
            set {
                this["AccessTokenSecret"] = value;
            }
        }
        
        /// <summary>
        /// Read-only at run time. The |DataDirectory| token is expanded by the data provider to the
        /// application's data folder, so the database file is found relative to it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=|DataDirectory|\\Statuses.sdf")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string StatusesConnectionString {
            get {
                return ((string)(this["StatusesConnectionString"]));
            }
        }
        
        /// <summary>
        /// Same form as StatusesConnectionString but names a second database file. The underscore
        /// in the property name matches the setting key that the indexer looks up.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=|DataDirectory|\\timeline_database.sdf")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string timeline_databaseConnectionString {
            get {
                return ((string)(this["timeline_databaseConnectionString"]));
            }
        }
        
        /// <summary>
        /// Root address of the Twitter API; every endpoint of Twitter is built from it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.twitter.com/")]
        public string TwitterApiRoot {
            get {
                return ((string)(this["TwitterApiRoot"]));
            }
        }
        
        /// <summary>
        /// Passed unchanged as the host part of the proxy address when settings are saved, and read
        /// only while UseWebProxy is true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WebProxyHost {
            get {
                return ((string)(this["WebProxyHost"]));
            }
            set {
                this["WebProxyHost"] = value;
            }
        }
        
        /// <summary>
        /// The port is stored as text and only parsed when settings are saved. A non-numeric value
        /// sets no proxy while UseWebProxy is true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WebProxyPort {
            get {
                return ((string)(this["WebProxyPort"]));
            }
            set {
                this["WebProxyPort"] = value;
            }
        }
        
        /// <summary>
        /// Chooses the branch in the saving handler: true builds a proxy from host and port, false
        /// clears the process-wide default proxy. The default text "False" is converted to the bool
        /// false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseWebProxy {
            get {
                return ((bool)(this["UseWebProxy"]));
            }
            set {
                this["UseWebProxy"] = value;
            }
        }
        
        /// <summary>
        /// The crawl intervals are stored as unsigned 16-bit values, so each one lies between 0 and
        /// 65535. The default text "120" is converted to the number 120.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        public ushort CrawlHomeTimelineInterval {
            get {
                return ((ushort)(this["CrawlHomeTimelineInterval"]));
            }
            set {
                this["CrawlHomeTimelineInterval"] = value;
            }
        }
        
        /// <summary>
        /// Default 180, with the same range and text conversion as CrawlHomeTimelineInterval.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("180")]
        public ushort CrawlMentionsInterval {
            get {
                return ((ushort)(this["CrawlMentionsInterval"]));
            }
            set {
                this["CrawlMentionsInterval"] = value;
            }
        }
        
        /// <summary>
        /// Default 360, with the same range as the other crawl intervals.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("360")]
        public ushort CrawlDirectMessagesInterval {
            get {
                return ((ushort)(this["CrawlDirectMessagesInterval"]));
            }
            set {
                this["CrawlDirectMessagesInterval"] = value;
            }
        }
        
        /// <summary>
        /// Default 480, with the same range as the other crawl intervals.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public ushort CrawlDirectMessagesSentInterval {
            get {
                return ((ushort)(this["CrawlDirectMessagesSentInterval"]));
            }
            set {
                this["CrawlDirectMessagesSentInterval"] = value;
            }
        }
        
        /// <summary>
        /// Converted from the default text "True". As with every user-scoped value, a change
        /// persists only after Save.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TweetWithEnter {
            get {
                return ((bool)(this["TweetWithEnter"]));
            }
            set {
                this["TweetWithEnter"] = value;
            }
        }
        
        /// <summary>
        /// Each instance, including the one behind Default, hooks its own SettingsSaving event.
        /// Every Save on it therefore applies the proxy settings before the values are written.
        /// </summary>
        public Settings() {
            this.SettingsSaving += this.SettingsSavingEventHandler;
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        /// <summary>
        /// Reads the proxy values from Default, not from sender, and never sets e.Cancel, so this
        /// handler does not stop the save. The result is global: WebRequest.DefaultWebProxy is used
        /// by every later WebRequest that sets no proxy of its own.
        /// </summary>
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
            if (Settings.Default.UseWebProxy) {
                // WebProxy(host, port) receives the host exactly as typed. A host and port that make
                // no proxy address (the empty defaults among them) leave the default proxy as it is,
                // and the settings are still saved.
                try {
                    System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(Settings.Default.WebProxyHost, int.Parse(Settings.Default.WebProxyPort));
                } catch (System.ArgumentNullException) {
                } catch (System.FormatException) {
                } catch (System.OverflowException) {
                }
            }
            else {
                // Null means no proxy at all rather than the system proxy, so later requests that
                // set no proxy connect directly.
                System.Net.WebRequest.DefaultWebProxy = null;
            }
        }
    }
}
