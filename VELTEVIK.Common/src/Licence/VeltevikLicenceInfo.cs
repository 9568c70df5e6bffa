/*
 * Works out whether this installation is licensed, at which level and for how many connections,
 * and caches the result in a shared instance. A machine serial is derived by hashing the system
 * volume's serial number. A licence key is valid when it equals the hash of that serial plus a
 * connection count from 0 to 99, optionally followed by "x" for the extended type. GetLicenceState
 * may first fetch the key and a subscription period from a web service and store them through
 * VeltevikGlobalConfig, then compares the licensed count with the live connection count from the
 * database. The LicenceState and LicenceType getters compute this once, and QueryLicenceState
 * recomputes it.
 */
using System;
using System.Linq;
using System.Text;
using VELTEVIK.Types;
using System.ComponentModel;

namespace VELTEVIK.Common.Licence
{
    public class VeltevikLicenceInfo
    {
        public enum LicenceStates
        {
            /// <summary>
            /// None doubles as the "not yet computed" marker for the cached state; GetLicenceState
            /// never returns it.
            /// </summary>
            None,
            Licenced,
            ConnectionsUnderLimit,
            ConnectionsOnLimit,
            ConnectionsOverLimit
        }

        public enum LicenceTypes
        {
            [Description("Demo Version")]
            Demo,
            [Description("Basic Version")]
            Basic,
            [Description("Extended Version")]
            Extended
        }

        /// <summary>
        /// Created on first access through Instance; the constructor is public, so other instances
        /// can still be made directly.
        /// </summary>
        static VeltevikLicenceInfo _Instance;

        private string _Serial = "";
        /// <summary>
        /// A negative value means the connection count has not been queried yet.
        /// </summary>
        private int _ConnectionsCount = -1;
        private LicenceStates _LicenceState = LicenceStates.None;
        private LicenceTypes _LicenceType = LicenceTypes.Demo;

        public static VeltevikLicenceInfo Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new VeltevikLicenceInfo();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Set by GetLicenceState: 0 on any failure, 999 for level-0 keys, otherwise the level
        /// found in the key.
        /// </summary>
        public int LicencedConnections { get; set; }
        public string MaxVersion
        {
            get
            {
                return VeltevikGlobalConfig.Instance.MaxVersion;
            }
            // The value is written to the global config immediately but saved to storage only
            // after first init is done, so earlier assignments stay in memory until a later save.
            set
            {
                VeltevikGlobalConfig.Instance.MaxVersion = value;
                if (VeltevikGlobalConfig.Instance.FirstInitDone)
                {
                    VeltevikGlobalConfig.Instance.Save();
                }
            }
        }

        public string NewestVersion
        {
            get
            {
                return VeltevikGlobalConfig.Instance.NewestVersion;
            }
            set
            {
                VeltevikGlobalConfig.Instance.NewestVersion = value;
                if (VeltevikGlobalConfig.Instance.FirstInitDone)
                {
                    VeltevikGlobalConfig.Instance.Save();
                }
            }
        }

        public string Licence
        {
            get
            {
                return VeltevikGlobalConfig.Instance.Licence;
            }
            set
            {
                VeltevikGlobalConfig.Instance.Licence = value;
                if (VeltevikGlobalConfig.Instance.FirstInitDone)
                {
                    VeltevikGlobalConfig.Instance.Save();
                }
            }
        }

        public string OnlineLicence
        {
            get
            {
                return VeltevikGlobalConfig.Instance.OnlineLicence;
            }
        }

        public string Serial
        {
            get
            {
                // Computed lazily, so the WMI query in GetSerial runs on first read; assigning a
                // non-empty value bypasses it.
                if (string.IsNullOrEmpty(_Serial))
                {
                    GetSerial();
                }
                return _Serial;
            }
            set
            {
                _Serial = value;
            }
        }

        public int ConnectionsCount
        {
            get
            {
                // Before first init, the database is not queried and the count reads as 0.
                if (!VeltevikGlobalConfig.Instance.FirstInitDone)
                {
                    return 0;
                }
                // ForceQueryConnectionCount defaults to true, so by default every read queries the
                // database again, including each of the up to three reads in GetLicenceState.
                if (_ConnectionsCount < 0 || ForceQueryConnectionCount)
                {
                    _ConnectionsCount = VeltevikDatabaseWrapper.Instance.GetConnectionsCount();
                }
                return _ConnectionsCount;
            }
            set
            {
                _ConnectionsCount = value;
            }
        }

        public LicenceStates LicenceState
        {
            get
            {
                // Because GetLicenceState never returns None, the state is computed once and then
                // held until QueryLicenceState replaces it.
                if (_LicenceState == LicenceStates.None)
                {
                    _LicenceState = GetLicenceState();
                }
                return _LicenceState;
            }
        }

        public LicenceTypes LicenceType
        {
            get
            {
                // The check is on the state rather than the type because GetLicenceState sets
                // _LicenceType as a side effect; reading the type first runs it.
                if (_LicenceState == LicenceStates.None)
                {
                    _LicenceState = GetLicenceState();
                }
                return _LicenceType;
            }
        }

        public bool Licenced
        {
            get
            {
                // ConnectionsOverLimit and None both count as unlicensed.
                if (LicenceState == LicenceStates.ConnectionsOnLimit ||
                    LicenceState == LicenceStates.ConnectionsUnderLimit)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsExtendedVersion
        {
            get
            {
                return LicenceType == LicenceTypes.Extended;
            }
        }

        public bool IsBasicVersion
        {
            get
            {
                // Anything that is not Extended counts as basic, so a Demo licence also reports
                // true here.
                return !IsExtendedVersion;
            }
        }

        /// <summary>
        /// MinValue lets the first CheckSubscription call through; a failed or empty reply moves
        /// this an hour ahead.
        /// </summary>
        private DateTime NextSubscription = DateTime.MinValue;

        /// <summary>
        /// When true, GetLicenceState ignores the registered subscription and asks the web service
        /// again.
        /// </summary>
        public bool ForceSubscription = false;
        public bool SubmitVersion = true;

        public bool ForceQueryConnectionCount = true;

        /// <summary>
        /// Collects localized diagnostics from GetLicenceState; the web calls overwrite it with
        /// exception text when they fail.
        /// </summary>
        public string Message = "";

        public VeltevikLicenceInfo()
        {
            LicencedConnections = -1;
        }

        /// <summary>
        /// Checks whether the stored NewestVersion is newer than the current version
        /// and newer than the version that has already been notified
        /// </summary>
        /// <param name="CurrentVersion"></param>
        /// <param name="NewestVersionNotified"></param>
        /// <returns></returns>
        public bool CheckUpdateNotify(string CurrentVersion, string NewestVersionNotified)
        {
            // Versions are compared as integers after removing dots, e.g. "2.1.5" becomes 215.
            // Unparsable parts become 0, which makes the result false. NewestVersionNotified must
            // not be null because Replace is called on it.
            if (!string.IsNullOrEmpty(NewestVersion) && !string.IsNullOrEmpty(CurrentVersion))
            { 
                int newVersion = 0;
                int currentVersion = 0;
                int Notified = 0;
                int.TryParse(this.NewestVersion.Replace(".", ""), out newVersion);
                int.TryParse(CurrentVersion.Replace(".", ""), out currentVersion);
                int.TryParse(NewestVersionNotified.Replace(".", ""), out Notified);
                if (newVersion > 0 && currentVersion > 0 && newVersion > currentVersion && newVersion > Notified)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false only when both versions parse to positive numbers and the current one is
        /// above MaxVersion; an empty or unparsable MaxVersion allows every version.
        /// </summary>
        public bool CheckVersion(string CurrentVersion)
        {
            if (!string.IsNullOrEmpty(this.MaxVersion) && !string.IsNullOrEmpty(CurrentVersion))
            {
                int maxVersion = 0;
                int currentVersion = 0;
                int.TryParse(this.MaxVersion.Replace(".", ""), out maxVersion);
                int.TryParse(CurrentVersion.Replace(".", ""), out currentVersion);
                if (maxVersion > 0 && currentVersion > 0 && currentVersion > maxVersion)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the serial, the online key and the executing assembly's version as query
        /// parameters and returns the raw response body. Any exception is caught and recorded in
        /// Message, and an empty string is returned.
        /// </summary>
        public string CheckOnline(string Onlinekey)
        {
            try
            {
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create("http://support.licence-server.example/licence.asp?serial=" + this.Serial + "&online=" + Onlinekey + "&version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // A configured proxy is used and bypassed for local addresses; credentials are
                // attached only when a proxy user is set.
                if (!string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.Proxy))
                {
                    webRequest.Proxy = new System.Net.WebProxy(VeltevikGlobalConfig.Instance.Proxy, true);
                    if (!string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.ProxyUser))
                        webRequest.Proxy.Credentials = new System.Net.NetworkCredential(VeltevikGlobalConfig.Instance.ProxyUser, VeltevikGlobalConfig.Instance.ProxyPassword);
                }
                System.Net.WebResponse webResponse = webRequest.GetResponse();
                System.IO.Stream stream = webResponse.GetResponseStream();
                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
                string resp = streamReader.ReadToEnd();
                streamReader.Close();
                stream.Close();
                webResponse.Close();
                return resp;
            }
            catch (Exception Exc)
            {
                Message = VeltevikUtils.FormatException(Exc) + Environment.NewLine;
            }

            return "";
        }

        /// <summary>
        /// Throttled by NextSubscription: while that time is in the future, no request is sent and
        /// an empty string is returned, which callers treat like an unreachable server.
        /// </summary>
        public string CheckSubscription()
        {
            try
            {
                if (this.NextSubscription > DateTime.Now)
                {
                    return "";
                }
                string Version = "";
                string OnlineKey = this.OnlineLicence;
                // With no online key configured, the fixed value "1" is sent instead.
                if (string.IsNullOrEmpty(OnlineKey))
                {
                    OnlineKey = "1";
                }
                if (this.SubmitVersion)
                {
                    Version = "&version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create("http://support.licence-server.example/licence.asp?licence=" + OnlineKey + "&serial=" + this.Serial + Version);
                if (!string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.Proxy))
                {
                    webRequest.Proxy = new System.Net.WebProxy(VeltevikGlobalConfig.Instance.Proxy, true);
                    if (!string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.ProxyUser))
                        webRequest.Proxy.Credentials = new System.Net.NetworkCredential(VeltevikGlobalConfig.Instance.ProxyUser, VeltevikGlobalConfig.Instance.ProxyPassword);
                }
                System.Net.WebResponse webResponse = webRequest.GetResponse();
                System.IO.Stream stream = webResponse.GetResponseStream();
                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
                string resp = streamReader.ReadToEnd();
                streamReader.Close();
                stream.Close();
                webResponse.Close();
                // An empty reply is throttled for an hour, just like an exception.
                if (resp == "")
                {
                    this.NextSubscription = DateTime.Now.AddHours(1);
                }
                return resp;
            }
            catch (Exception Exc)
            {
                Message = VeltevikUtils.FormatException(Exc) + Environment.NewLine;
                this.NextSubscription = DateTime.Now.AddHours(1);
            }
            return "";
        }

        /// <summary>
        /// Sets ForceSubscription before recomputing, so a forced call also leaves the flag set for
        /// later computations.
        /// </summary>
        public void QueryLicenceState(bool _ForceSubscription = false)
        {
            ForceSubscription = _ForceSubscription;
            _LicenceState = GetLicenceState();
        }

        /// <summary>
        /// Every failure path returns ConnectionsOverLimit with LicencedConnections 0 and a
        /// localized reason in Message. Early returns leave _LicenceType at its previous value,
        /// which starts as Demo.
        /// </summary>
        public LicenceStates GetLicenceState()
        {
            Message = "";
            LicenceTypes Type = LicenceTypes.Demo;
            int founcLicenceLevel = -1;
            // Only when no licence is stored is the key fetched with the online licence; the
            // Licence setter then persists it.
            if (string.IsNullOrEmpty(this.Licence) && !string.IsNullOrEmpty(this.OnlineLicence))
            {
                this.Licence = CheckOnline(this.OnlineLicence);
            }
            if (string.IsNullOrEmpty(this.Licence))
            {
                Message += GlobalLocalizedStrings.Localize("LIC_NoLicence") + Environment.NewLine;
                LicencedConnections = 0;
                return LicenceStates.ConnectionsOverLimit;
            }
            // 38 is the length of an Encrypt result: 32 hex digits plus 6 dashes.
            if (this.Licence.Length != 38)
            {
                Message += GlobalLocalizedStrings.Localize("LIC_WrongFormat") + Environment.NewLine;
                LicencedConnections = 0;
                return LicenceStates.ConnectionsOverLimit;
            }
            bool checkLicenceOnline = true;
            DateTime? registeredSubscription = null;
            // RegisterLicence holds an encrypted value: either a fixed marker that turns off
            // online checks, or the tick count of the subscription expiry.
            string registeredLicence = VeltevikGlobalConfig.Instance.RegisterLicence;
            if (!string.IsNullOrEmpty(registeredLicence) && !this.ForceSubscription)
            {
                if (AesEncrypt.Decrypt(registeredLicence) == "--0ff1in3--")
                {
                    checkLicenceOnline = false;
                    this.ForceSubscription = false;
                }
                else
                {
                    long Ticks = 0;
                    if (Int64.TryParse(AesEncrypt.Decrypt(registeredLicence), out Ticks))
                    {
                        registeredSubscription = new DateTime((long)Ticks);
                        // A registered expiry still in the future skips the web request.
                        if (registeredSubscription.Value > DateTime.Now)
                        {
                            checkLicenceOnline = false;
                        }
                    }
                }
            }
            if (checkLicenceOnline || this.ForceSubscription)
            {
                string Result = CheckSubscription();
                if (!string.IsNullOrEmpty(Result))
                {
                    // The reply is space-separated. Token 0 is the licence key, token 1 is the
                    // encrypted subscription length, and later tokens prefixed "1:" or "2:" set
                    // MaxVersion or NewestVersion.
                    string[] splitArr = Result.Split(' ');
                    if (splitArr.Length < 2)
                    {
                        Message += GlobalLocalizedStrings.Localize("LIC_WrongOnlineFormat") + Environment.NewLine + splitArr[0] + Environment.NewLine;
                        LicencedConnections = 0;
                        return LicenceStates.ConnectionsOverLimit;
                    }
                    // MaxVersion is cleared first, so a reply without a "1:" token removes any
                    // earlier limit; both version values are applied before the key length is
                    // checked.
                    this.MaxVersion = "";
                    if (splitArr.Length > 2)
                    {
                        for (int splitCount = 2; splitCount < splitArr.Length; splitCount++)
                        {
                            if (splitArr[splitCount].StartsWith("1:"))
                            {
                                this.MaxVersion = splitArr[splitCount].Substring(2);
                            }
                            if (splitArr[splitCount].StartsWith("2:"))
                            {
                                this.NewestVersion = splitArr[splitCount].Substring(2);
                            }
                        }
                    }
                    if (splitArr[0].Length != 38)
                    {
                        Message += GlobalLocalizedStrings.Localize("LIC_WrongFormat") + Environment.NewLine + splitArr[0] + Environment.NewLine;
                        LicencedConnections = 0;
                        return LicenceStates.ConnectionsOverLimit;
                    }

                    VeltevikGlobalConfig.Instance.Licence = splitArr[0];
                    if (VeltevikGlobalConfig.Instance.FirstInitDone)
                    {
                        VeltevikGlobalConfig.Instance.Save();
                    }
                    this.Licence = splitArr[0];

                    // Token 1 is matched against the hashed day counts 1, 7, 30, 180 and 365, and
                    // the new expiry (now plus that many days) is stored encrypted as ticks. An
                    // unmatched token gets one day.
                    if (Encrypt("1") == splitArr[1])
                    {
                        VeltevikGlobalConfig.Instance.RegisterLicence = AesEncrypt.Encrypt(DateTime.Now.AddDays(1).Ticks.ToString());
                        if (VeltevikGlobalConfig.Instance.FirstInitDone)
                        {
                            VeltevikGlobalConfig.Instance.Save();
                        }
                    }
                    else if (Encrypt("7") == splitArr[1])
                    {
                        VeltevikGlobalConfig.Instance.RegisterLicence = AesEncrypt.Encrypt(DateTime.Now.AddDays(7).Ticks.ToString());
                        if (VeltevikGlobalConfig.Instance.FirstInitDone)
                        {
                            VeltevikGlobalConfig.Instance.Save();
                        }
                    }
                    else if (Encrypt("30") == splitArr[1])
                    {
                        VeltevikGlobalConfig.Instance.RegisterLicence = AesEncrypt.Encrypt(DateTime.Now.AddDays(30).Ticks.ToString());
                        if (VeltevikGlobalConfig.Instance.FirstInitDone)
                        {
                            VeltevikGlobalConfig.Instance.Save();
                        }
                    }
                    else if (Encrypt("180") == splitArr[1])
                    {
                        VeltevikGlobalConfig.Instance.RegisterLicence = AesEncrypt.Encrypt(DateTime.Now.AddDays(180).Ticks.ToString());
                        if (VeltevikGlobalConfig.Instance.FirstInitDone)
                        {
                            VeltevikGlobalConfig.Instance.Save();
                        }
                    }
                    else if (Encrypt("365") == splitArr[1])
                    {
                        VeltevikGlobalConfig.Instance.RegisterLicence = AesEncrypt.Encrypt(DateTime.Now.AddDays(365).Ticks.ToString());
                        if (VeltevikGlobalConfig.Instance.FirstInitDone)
                        {
                            VeltevikGlobalConfig.Instance.Save();
                        }
                    }
                    else
                    {
                        VeltevikGlobalConfig.Instance.RegisterLicence = AesEncrypt.Encrypt(DateTime.Now.AddDays(1).Ticks.ToString());
                        if (VeltevikGlobalConfig.Instance.FirstInitDone)
                        {
                            VeltevikGlobalConfig.Instance.Save();
                        }
                    }
                }
                else if (string.IsNullOrEmpty(registeredLicence) || (registeredSubscription.HasValue && registeredSubscription.Value.AddDays(5) < DateTime.Now))
                {
                    Message += GlobalLocalizedStrings.Localize("LIC_OnlineUnavailable") + Environment.NewLine;
                    LicencedConnections = 0;
                    return LicenceStates.ConnectionsOverLimit;
                }
            }

            bool found = false;
            // Tries levels 0 to 99, checking the basic form (serial + level) before the extended
            // form (serial + level + "x"). For example, a key equal to Encrypt(Serial + "5x")
            // gives Extended with 5 connections.
            for (int count = 0; count < 100; count++)
            {
                if (this.Licence == this.Encrypt(this.Serial + count.ToString()))
                {
                    found = true;
                    founcLicenceLevel = count;
                    Type = LicenceTypes.Basic;
                    break;
                }
                else if (this.Licence == this.Encrypt(this.Serial + count.ToString() + "x"))
                {
                    found = true;
                    founcLicenceLevel = count;
                    Type = LicenceTypes.Extended;
                    break;
                }
            }
            // Level 0 grants 999 connections and is under the limit regardless of the current
            // count.
            if (founcLicenceLevel == 0)
            {
                this.LicencedConnections = 999;
                _LicenceType = Type;
                return LicenceStates.ConnectionsUnderLimit;
            }
            if (found || founcLicenceLevel > 0)
            {
                LicencedConnections = founcLicenceLevel;
                _LicenceType = Type;
                // Each comparison reads ConnectionsCount afresh, and the three branches cover
                // every outcome, so a found key always returns here.
                if (this.ConnectionsCount < this.LicencedConnections)
                {
                    return LicenceStates.ConnectionsUnderLimit;
                }
                else if (this.ConnectionsCount == this.LicencedConnections)
                {
                    return LicenceStates.ConnectionsOnLimit;
                }
                else if (this.ConnectionsCount > this.LicencedConnections)
                {
                    return LicenceStates.ConnectionsOverLimit;
                }
            }
            // Reached only when no level from 0 to 99 matched the licence.
            _LicenceType = LicenceTypes.Demo;
            LicencedConnections = 0;
            Message += GlobalLocalizedStrings.Localize("LIC_InvalidLicence") + Environment.NewLine;
            return LicenceStates.ConnectionsOverLimit;
        }

        /// <summary>
        /// Reads the C: volume serial number through WMI; any failure is swallowed and a fixed
        /// fallback value is used. The result stored in _Serial is the Encrypt hash of that value
        /// with "VELTEVIK" appended, so Serial is always 38 characters.
        /// </summary>
        public string GetSerial()
        {
            string Serial = "";
            try
            {
                string letter = "C";
                System.Management.ManagementObject moDevice = new System.Management.ManagementObject("win32_logicaldisk.deviceid=\"" + letter + ":\"");
                moDevice.Get();
                Serial = moDevice["VolumeSerialNumber"].ToString();
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(Serial))
            {
                Serial = "pmjfdi-32483";
            }
            _Serial = this.Encrypt(Serial + "VELTEVIK");
            return _Serial;
        }

        /// <summary>
        /// Builds the basic-form key for the current serial and LicencedConnections, the same form
        /// the level loop in GetLicenceState accepts.
        /// </summary>
        public string GetLicence()
        {
            return this.Encrypt(this.Serial + this.LicencedConnections.ToString());
        }

        /// <summary>
        /// Hashes the value's bytes in the system default encoding with MD5 and writes the 16 bytes
        /// as 32 uppercase hex digits, with a dash after every fifth digit. That adds six dashes,
        /// after digits 5, 10, 15, 20, 25 and 30, giving 38 characters with no trailing dash.
        /// </summary>
        public string Encrypt(string Value)
        {
            byte[] bs = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.Default.GetBytes(Value));
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            for (int i = 0; i < bs.Length; i++)
            {
                s.Append(bs[i].ToString("x2"));
            }
            string result = s.ToString();
            string buf = "";
            int inc = 0;
            for (int i = 0; i < result.Length; i++)
            {
                buf += result[i].ToString().ToUpper();
                if (inc == 4)
                {
                    inc = 0;
                    buf += "-";
                }
                else
                {
                    inc++;
                }
            }
            return buf;

        }
    }
}
