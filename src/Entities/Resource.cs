/*
 * Settings row for the Resource table, covering connection, client, language and scheduling
 * values. Two raw text columns are parsed on assignment into Computed views: a semicolon list of
 * allowed IPs and a JSON object read into SSOSettings. ParentResource and FilesPrefix are Computed
 * and not stored.
 */
using DordaTec.Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using System;

namespace DordaTec.Common.Entities
{
    [Table("Resource")]
    public class Resource : BaseEntity
    {
        #region ctor
        public Resource() : base()
        {

        }
        #endregion ctor
        public string URLPrefix { get; set; }
        public string ConnectionString { get; set; }

        public int ClientID { get; set; }

        public int IdleTimeInMinutes { get; set; }

        public string FileSystemProviderSettings { get; set; }
        public int DefaultLanguage { get; set; }
        public string AdditionalProperties { get; set; }
        public string DBName { get; set; }
        public int? CRM_ID { get; set; }
        public bool OnlineSchedulingServiceEnable { get; set; }
        public string ApiToken { get; set; }

        private string _strAllowedIPs;
        /// <summary>
        /// Splits on ';' only the first time a non-empty value is set. Later sets change the string
        /// but keep the first array. Split keeps empty entries, so "a;b;" gives three items, the
        /// last one empty.
        /// </summary>
        public string StrAllowedIPs
        {
            get
            {
                return _strAllowedIPs;
            }
            set
            {
                _strAllowedIPs = value;
                if (!string.IsNullOrEmpty(_strAllowedIPs) && _allowedIPs == null)
                {
                    _allowedIPs = _strAllowedIPs.Split(';');
                }
            }
        }

        private string[] _allowedIPs;
        /// <summary>
        /// Null until StrAllowedIPs gets a non-empty value. There is no setter, so it changes only
        /// through StrAllowedIPs.
        /// </summary>
        [Computed]
        public string[] AllowedIPs
        {
            get
            {
                return _allowedIPs;
            }
        }
        public int? ParentResourceID { get; set; }
        [Computed]
        public Resource ParentResource { get; set; }
        [Computed]
        public string FilesPrefix { get; set; }
        private string _strSSOSettings;
        /// <summary>
        /// Deserializes only while _SSOSettings is still null. Invalid JSON is swallowed and leaves
        /// it null, so a later valid string can still parse. Once parsed, new strings are stored
        /// but not parsed again.
        /// </summary>
        public string StrSSOSettings
        {
            get
            {
                return _strSSOSettings;
            }
            set
            {
                _strSSOSettings = value;
                if (!string.IsNullOrEmpty(_strSSOSettings) && _SSOSettings == null)
                {
                    try
                    {
                        _SSOSettings = JsonConvert.DeserializeObject<SSOSettings>(_strSSOSettings);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private SSOSettings _SSOSettings;
        [Computed]
        public SSOSettings SSOSettings
        {
            get { return _SSOSettings; }
        }


    }
    /// <summary>
    /// Shape of the JSON in StrSSOSettings; Json.NET matches these property names
    /// case-insensitively by default.
    /// </summary>
    public class SSOSettings
    {
        public bool Active { get; set; }
        public string TenantID { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
    }
}
