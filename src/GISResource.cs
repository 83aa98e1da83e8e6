/*
 * Abstract base for resources of this data source that tracks an initialized flag, a
 * staging-server switch and an access token from a web token service. The staging flag lives in a
 * lazily built RequiresNoInitProps object, read first from DataSource.State and otherwise from the
 * JSON resource definition. SaveState writes that flag back, plus any token held. Token reads the
 * cached or stored copy and otherwise calls RefreshToken, which sends the data source's identity
 * as network credentials. The staging-flag key includes type, name and definition, while the token
 * key varies only with the staging flag.
 */
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.Geometry;
using System.Collections;
using System.Net;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.TokenService;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
    [Serializable]
    public abstract class GISResource : IGISResource
    {
        // Properties
        public string Name { get; set; }
        public string ResourceDefinition { get; set; }
        public IGISDataSource DataSource { get; set; }
        public GISFunctionalityCollection Functionalities { get; set; }

        /// <summary>
        /// XmlIgnore keeps the flag out of XML serialization; Initialize sets it and Dispose clears
        /// it.
        /// </summary>
        [XmlIgnore]
        internal bool initialized = false;
        public bool Initialized
        {
            get { return initialized; }
        }
        public abstract bool SupportsFunctionality(Type functionalityType);
        public abstract IGISFunctionality CreateFunctionality(Type functionalityType, string functionalityName);
        /// <summary>
        /// Built on first use by NonInitProps and null until then.
        /// </summary>
        private RequiresNoInitProps nonInitProps;
        private int timeout = 1000;

        internal GISResource()
        {
            Functionalities = new GISFunctionalityCollection();
        }
        internal GISResource(string name, GISDataSource dataSource)
        {
            this.Name = name;
            this.DataSource = dataSource;
            this.Functionalities = new GISFunctionalityCollection();
        }

        public virtual void Initialize()
        {
            this.initialized = true;
        }
        public int ValidationTimeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        /// <summary>
        /// Saves the staging flag, and the token only when one was loaded or fetched; does nothing
        /// without a data source or its state.
        /// </summary>
        public virtual void SaveState()
        {
            // Both checks return early, so without state nothing is written and the next
            // NonInitProps load falls back to the resource definition.
            if (this.DataSource == null)
            {
                return;
            }
            if (DataSource.State == null)
            {
                return;
            }

            this.DataSource.State[keyNonInit] = NonInitProps.Save();
            // A null token is not written, so a token saved earlier stays in state under its key.
            if (_token != null)
            {
                this.DataSource.State[keyToken] = _token;
            }
            

        }
        public virtual void LoadState()
        {
            
        }
        public virtual void ClearState()
        {
            
        }
        public virtual void Dispose()
        {
            this.initialized = false;
        }

        /// <summary>
        /// Parses a JSON object such as {"Staging": true}. Text that fails to parse, is not a JSON
        /// object or lacks Staging leaves useStaging false.
        /// </summary>
        internal static void FromResourceDefinition(string resourceDefinition, out bool useStaging)
        {
            Dictionary<string, object> parms = null;
            useStaging = false;

            // deserialize the staging stuff
            JavaScriptSerializer ser = new JavaScriptSerializer();
            try
            {
                parms = ser.DeserializeObject(resourceDefinition) as Dictionary<string, object>;
            }
            catch
            {
            }

            if (parms != null && parms.ContainsKey("Staging"))
            {
                // The value must be a JSON boolean for this cast; false also leaves useStaging
                // false.
                if ((bool)parms["Staging"])
                {
                    useStaging = true;
                }
            }  
        }

        /// <summary>
        /// Setting this changes keyToken, so later state lookups use a different entry, but an
        /// already loaded _token field is kept.
        /// </summary>
        public bool UseStagingServer
        {
            get { return NonInitProps.UseStagingServer; }
            set { NonInitProps.UseStagingServer = value; }
        }

        RequiresNoInitProps NonInitProps
        {
            get
            {
                // only want to load these once

                if (nonInitProps == null)
                {
                    // State is consulted first, so a value saved by SaveState overrides the
                    // resource definition. A stored entry that is not a Hashtable restores to
                    // false.
                    if (DataSource != null && DataSource.State != null)
                    {
                        object o = DataSource.State[keyNonInit];
                        if (o != null)
                        {
                            nonInitProps = RequiresNoInitProps.Restore(o);
                        }
                    }

                    // did we have them stored in state?
                    if (nonInitProps == null)
                    {
                        // create out of the data source def
                        nonInitProps = new RequiresNoInitProps(this);
                    }
                }

                return nonInitProps;
            }
        }

        #region RequiresNoInitProps
        [Serializable]
        private class RequiresNoInitProps
        {
            public bool UseStagingServer = false;

            public RequiresNoInitProps()
            {
            }

            public RequiresNoInitProps(GISResource mr)
            {
                FromResourceDefinition(mr.ResourceDefinition, out this.UseStagingServer);
            }

            /// <summary>
            /// Stored as a Hashtable with a Staging entry, the shape Restore expects.
            /// </summary>
            public object Save()
            {
                Hashtable ht = new Hashtable();
                ht["Staging"] = this.UseStagingServer;
                return ht;
            }

            public static RequiresNoInitProps Restore(object o)
            {
                RequiresNoInitProps nip = new RequiresNoInitProps();

                if (o is Hashtable)
                {
                    Hashtable ht = o as Hashtable;
                    if (ht.ContainsKey("Staging"))
                    {
                        nip.UseStagingServer = (bool )ht["Staging"];
                    }
                }
                return nip;
            }
        }

        #endregion

        private string keyNonInit
        {
            get
            {
                return key + "GISResourceNonInit";
            }
        }

        private string keyToken 
        {
            get
            {
                // Example: with staging on the key is TokenInit0, otherwise TokenInit1. It omits
                // the resource key, so resources sharing one data source share a token per staging
                // setting.
                return "TokenInit" + (UseStagingServer ? "0" : "1");
            }
        }

        private string _token;
        public string Token
        {
            get
            {
                // Lookup order is the in-memory field, then DataSource.State, then a new token
                // valid for 480 minutes. A fetched token is cached in _token and reaches state
                // only through SaveState.
                if (_token == null)
                {
                    _token = DataSource.State[keyToken] as string;
                    if (_token == null)
                    {
                        return RefreshToken(480);
                    }
                }
                return _token;
            }
        }
        public string RefreshToken(int timeout)
        {
            if (this.DataSource == null)
            {
                return null;
            }

            // DataSource.Identity is parsed as an identity string; its user name and password
            // become the proxy's network credentials.
            Identity id = Identity.FromString(DataSource.Identity);
            string username = id.UserName;
            string pwd = id.Password;
            CommonServiceProxy proxy = new CommonServiceProxy();
            // Without staging the proxy keeps its default endpoint.
            if (UseStagingServer)
            {
                proxy.Url = "http://staging.common.virtualearth.net/find-30/common.asmx";
            }
            
            proxy.Credentials = new NetworkCredential(username, pwd);
            ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.TokenService.TokenSpecification ts = new ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.TokenService.TokenSpecification();
            // The timeout argument is a validity period in minutes.
            ts.TokenValidityDurationMinutes = timeout;
            // For a remote web request the token is tied to the caller's address. Outside a
            // request, or for local requests, a fixed loopback address is sent.
            if (System.Web.HttpContext.Current != null && !System.Web.HttpContext.Current.Request.IsLocal)
            {
                ts.ClientIPAddress = System.Web.HttpContext.Current.Request.UserHostAddress;
            }
            else
            {
                ts.ClientIPAddress = "127.0.0.1";
            }

            try
            {
                // A successful call overwrites the cached token; exceptions from the service
                // propagate to the caller.
                _token = proxy.GetClientToken(ts);
                return _token;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        #region properties

        
        /// <summary>
        /// Combines runtime type, name and resource definition, so resources differing in any of
        /// these use separate staging-flag entries.
        /// </summary>
        internal string key
        {
            get
            {
                return string.Format("{0}:{1}:{2}", this.GetType(), this.Name, this.ResourceDefinition);
            }
        }
        #endregion

    }
}
