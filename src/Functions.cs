/*
 * Watches the clipboard for text wrapped in the configured start and end markers and turns the
 * text between them into a request for a JSON file on the data server. The response is parsed into
 * JSON, BELVITECObject and parameter objects, and each object's .rfa file is downloaded from the
 * host named in a response header into the temp folder. A one-second timer waits until every
 * pending file exists, then copies the first object's family data and parameters into the shared
 * Var lists and marks Var.InsertData as READY. The static DownloadedFiles list is shared between
 * the download code and the timer thread, so it is locked around changes and scans. Proxy settings
 * are saved as XML under a named mutex and applied to every RestSharp, WebClient and HEAD request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Timers;
using System.Windows.Forms;
using RestSharp;
using static drariZa.Data;

namespace drariZa
{
    /// <summary>
    /// Static entry point: StartMonitor must run before any clipboard event, because it creates
    /// DownloadedFiles and DownloadChecker, which the download path uses.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Polls pending downloads once a second; DownloadFiles starts it only when at least one
        /// file was queued.
        /// </summary>
        private static System.Timers.Timer DownloadChecker;
        private static ClipboardMonitor clipBoardMonitor;
        /// <summary>
        /// Full temp-folder paths of files that are still downloading; written by DownloadFiles and
        /// emptied by DownloadCheckerEvent on the timer thread.
        /// </summary>
        private static List<string> DownloadedFiles;

        public static void StartMonitor()
        {
            DownloadedFiles = new List<string>();

            // The interval is set here, but the timer is started only by DownloadFiles.
            DownloadChecker = new System.Timers.Timer();
            DownloadChecker.Elapsed += new ElapsedEventHandler(DownloadCheckerEvent);
            DownloadChecker.Interval = 1000;

            // Keeping the monitor in a static field keeps it, and its event subscription, alive
            // for as long as the class is in use.
            clipBoardMonitor = new ClipboardMonitor();
            clipBoardMonitor.ClipboardChanged += new EventHandler<ClipboardChangedEventArgs>(clipboardMonitor_ClipboardChanged);

            Var.EventId = null;
        }

        /// <summary>
        /// Starts a fetch only when the whole clipboard text is one token framed by the markers;
        /// any exception, such as when the clipboard holds no text, is swallowed and the event is
        /// ignored.
        /// </summary>
        private static void clipboardMonitor_ClipboardChanged(object sender, ClipboardChangedEventArgs e)
        {
            try
            {
                string clipboardText = e.DataObject.GetData("Text").ToString();
                string startMarker = Var.TokenStart;
                string endMarker = Var.TokenEnd;
                // Example with markers "[" and "]" and text "[abc]": startIndex is 0, the end
                // marker is found at 4, and lastIndex is 5 - 1 = 4, so the token is accepted.
                int startIndex = clipboardText.IndexOf(startMarker);
                // The search begins after the start marker, so an end marker that appears earlier
                // in the text makes nextIndex differ from lastIndex and rejects the text.
                int nextIndex = clipboardText.IndexOf(endMarker, startIndex + 1);
                int lastIndex = clipboardText.Length - endMarker.Length;
                // Text with anything before the start marker or after the end marker, such as
                // "x[abc]", gives startIndex 1 and is ignored.
                if (startIndex == 0 && nextIndex == lastIndex)
                {
                    // For "[abc]" this gives "abc", and the request goes to DataServerUrl +
                    // "abc.json".
                    string token = clipboardText.Replace(startMarker, "").Replace(endMarker, "");
                    GetRequest(Var.DataServerUrl + token + ".json");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every second after DownloadFiles starts the timer.
        /// </summary>
        private static void DownloadCheckerEvent(Object source, ElapsedEventArgs e)
        {
            if (DownloadedFiles.Count > 0)
            {
                // Var.DownloadFinish is cleared when a Downloader starts and set when one
                // completes, so files are checked only after a completion.
                if (Var.DownloadFinish)
                {
                    // Names are collected first and removed afterwards, because removing items
                    // from a List while a foreach runs over it throws InvalidOperationException.
                    List<string> removeItems = new List<string>();
                    
                    lock (DownloadedFiles)
                    {
                        foreach(string fileName in DownloadedFiles)
                        {
                            if(System.IO.File.Exists(fileName))
                            {
                                removeItems.Add(fileName);
                            }
                        }

                        foreach(string removeItem in removeItems)
                        {
                            DownloadedFiles.Remove(removeItem);
                        }                    
                    }

                    // An empty list means every queued file now exists on disk, so the family data
                    // can be published.
                    if(DownloadedFiles.Count == 0)
                    {
                        InsertFamily();
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the first downloaded object; with an empty belviTecObjects list, index 0
        /// throws.
        /// </summary>
        private static void InsertFamily()
        {
            // Slot 0 is a status flag: it reads "INPROGRESS" while the lists are rebuilt and turns
            // "READY" only after the name, type and mode are appended at slots 1 to 3.
            Var.InsertData = new List<string>();
            Var.InsertData.Add("INPROGRESS");
            string famlyName = Var.JSON.belviTecObjects[0].familyName;
            string familyType = Var.JSON.belviTecObjects[0].familyType;
            string insertMode = Var.JSON.belviTecObjects[0].insertMode;

            // The Names, Values, Types and Units lists are parallel: index i in each list
            // describes the same parameter, so all four are cleared and filled together.
            Var.InsParamsNames.Clear();
            Var.InsParamsValues.Clear();
            Var.InsParamsTypes.Clear();
            Var.InsParamsUnits.Clear();

            Var.TypParamsNames.Clear();
            Var.TypParamsValues.Clear();
            Var.TypParamsTypes.Clear();
            Var.TypParamsUnits.Clear();

            foreach (instanceParameter param in Var.JSON.belviTecObjects[0].instanceParameters)
            {
                Var.InsParamsNames.Add(param.Name);
                Var.InsParamsValues.Add(param.Value);
                Var.InsParamsTypes.Add(param.Type);
                Var.InsParamsUnits.Add(param.Unit);
            }

            Var.TypParamsNames.Clear();
            Var.TypParamsValues.Clear();
            Var.TypParamsTypes.Clear();
            Var.TypParamsUnits.Clear();

            foreach (typeParameter param in Var.JSON.belviTecObjects[0].typeParameters)
            {
                Var.TypParamsNames.Add(param.Name);
                Var.TypParamsValues.Add(param.Value);
                Var.TypParamsTypes.Add(param.Type);
                Var.TypParamsUnits.Add(param.Unit);
            }

            Var.InsertData.Add(famlyName);
            Var.InsertData.Add(familyType);
            Var.InsertData.Add(insertMode);

            // Set last, so a reader that waits for "READY" sees the parameter lists and slots 1 to
            // 3 already filled.
            Var.InsertData[0] = "READY";

        }

        /// <summary>
        /// Fetches the JSON for a token, stores the parsed result in Var.JSON and starts the file
        /// downloads; errors are shown in a message box, and the raw body, or "" after a failure,
        /// is returned.
        /// </summary>
        private static string GetRequest(string url)
        {
            string stringResponse = "";
            try
            {
                var client = new RestClient(url);
                SetProxy(ref client);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                // The header gives the host that the .rfa files are fetched from in DownloadFiles.
                string libraryorigin = GetLibraryOrigin(response);
                stringResponse = response.Content;
                // Without a target type, Json.NET returns a dynamic token tree, which
                // deserializeRequest reads by property name.
                dynamic jsonObject = Newtonsoft.Json.JsonConvert.DeserializeObject(stringResponse);

                if (jsonObject != null)
                {
                    JSON token = deserializeRequest(jsonObject);
                    // Assigned before DownloadFiles runs, so the Path trimming done there also
                    // shows up in Var.JSON.
                    Var.JSON = token;
                    DownloadFiles(token, libraryorigin);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return stringResponse;
        }

        /// <summary>
        /// Finds the response header whose name equals Var.LibraryOrigin; the comparison is exact
        /// and case-sensitive.
        /// </summary>
        private static string GetLibraryOrigin(IRestResponse response)
        {
            foreach (Parameter parameter in  response.Headers)
            {
                if(parameter.Name == Var.LibraryOrigin)
                {
                    return parameter.Value.ToString();
                }
            }

            return "";
        }

        /// <summary>
        /// Queues a download for each object whose file exists on the server and isn't already in
        /// the temp folder, then either starts the timer or publishes at once when nothing is
        /// pending.
        /// </summary>
        private static void DownloadFiles(JSON jsonObject, string libraryOrigin)
        {
            foreach (BELVITECObject obj in jsonObject.belviTecObjects)
            {
                string fileName = obj.familyName;
                obj.Path = obj.Path.TrimEnd('/');
                string url = @"http://" + libraryOrigin + $"{obj.Path}/{fileName}.rfa";
                if (ExistURL(url))
                {
                    DownloadAsyc downloader = new DownloadAsyc();
                    string location = Data.Path.TempFolder + "/" + fileName + ".rfa";

                    // Names such as "../x" resolve outside the temp folder and are skipped, so no
                    // file is written outside it.
                    if (!IsInsideFolder(Data.Path.TempFolder, location))
                    {
                        continue;
                    }

                    // A file that is already present is neither downloaded nor tracked, so it
                    // never delays InsertFamily.
                    if(!System.IO.File.Exists(location))
                    {
                        // Locked because the timer thread scans and removes from the same list.
                        lock (DownloadedFiles) DownloadedFiles.Add(location);
                        downloader.DownloadAsync(url, location);
                    }
                    
                }
            }

            if (DownloadedFiles.Count > 0)
            {
                DownloadChecker.Start();
            }
            else
            {
                InsertFamily();
            }

        }

        /// <summary>
        /// True when location resolves to a path under baseFolder; GetFullPath collapses "." and
        /// ".." segments before the comparison.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string location)
        {
            // The trailing separator keeps a sibling such as "C:\Temp2\a" from matching the base
            // "C:\Temp"; the comparison ignores case, as Windows paths do.
            string basePath = System.IO.Path.GetFullPath(baseFolder + "/");
            string fullPath = System.IO.Path.GetFullPath(location);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #region Deserilization methods
        /// <summary>
        /// Copies the dynamic token into typed objects, reading "id", "target", "mode" and the
        /// "BELVITECObjects" array; on any error the message is shown and the partly filled object
        /// is returned.
        /// </summary>
        private static JSON deserializeRequest(dynamic token)
        {
            JSON tk = new JSON();
            try
            { 
                tk.id = token.id;
                tk.target = token.target;
                tk.mode = token.mode;
                dynamic items = token.BELVITECObjects;

                foreach (dynamic item in items)
                {
                    BELVITECObject belviTecObject = new BELVITECObject();
                    belviTecObject.Path = item.path;
                    belviTecObject.familyName = item.familyName;
                    belviTecObject.familyType = item.familyType;
                    belviTecObject.insertMode = item.insertMode;

                    // The parameter collections are optional; a missing property is skipped,
                    // leaving the object's list empty.
                    if(item.instanceParamiters != null)
                    {
                        dynamic instanceParamiters = item.instanceParamiters;
                        foreach (dynamic instanceParamiter in instanceParamiters)
                        {
                            instanceParameter insParam = new instanceParameter();
                            insParam.Name = instanceParamiter.Name;

                            // Each child of the entry overwrites Type, Value and Unit, so the last
                            // child's values are the ones kept.
                            foreach (dynamic p in instanceParamiter)
                            {
                                insParam.Type = p.type;
                                insParam.Value = p.value;
                                insParam.Unit = p.unit;
                            }

                            belviTecObject.instanceParameters.Add(insParam);
                        }

                    }

                    if (item.typeParamiters != null)
                    {
                        dynamic typeParamiters = item.typeParamiters;

                        foreach (dynamic typeParamiter in typeParamiters)
                        {
                            typeParameter typeParam = new typeParameter();
                            typeParam.Name = typeParamiter.Name;

                            foreach (dynamic p in typeParamiter)
                            {
                                typeParam.Type = p.type;
                                typeParam.Value = p.value;
                                typeParam.Unit = p.unit;
                            }
                            belviTecObject.typeParameters.Add(typeParam);
                        }
                    }

                    tk.belviTecObjects.Add(belviTecObject);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return tk;
        }

        /// <summary>
        /// Splits a value into a leading number and the rest: "12mm" stops at index 2 and gives
        /// ["12", "mm"].
        /// </summary>
        private static List<string> GetUnitsFromString(string value)
        {
            int firstCharacter = 0;
            List<string> result = new List<string>();
            // Starts at index 1, so the first character always goes into the number part; a value
            // with no non-digit after it, such as "25", leaves firstCharacter at 0 and gives ["",
            // "25"].
            for (int i = 1; i < value.Length; i++)
            {
                char character = value[i];
                string stringChar = "";
                stringChar += character;

                int charInt;
                if (!int.TryParse(stringChar, out charInt))
                {
                    firstCharacter = i;
                    break;
                }

            }

            result.Add(value.Substring(0, firstCharacter));
            result.Add(value.Substring(firstCharacter, value.Length - firstCharacter));

            return result;
        }
        #endregion

        #region Proxy

        /// <summary>
        /// Stored in the XML proxy file and checked by both SetProxy overloads and by ExistURL.
        /// </summary>
        public enum ProxyMode
        {
            None,
            DefaultSystemProxy,
            CustomProxy
        }

        /// <summary>
        /// Writes the current settings, or defaults if none were loaded, to the proxy file as XML.
        /// </summary>
        public static void SaveProxySettings()
        {
            Proxy settings = ProxySettings.Settings ?? new Proxy();
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Proxy));
            // The named mutex is system-wide, so saving and loading in different processes never
            // touch the file at the same time; it is released in finally even when serialization
            // throws.
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, "CYRALIA-ReadWriteProxySettings");
            mutex.WaitOne();
            try
            {
                using (TextWriter writer = new StreamWriter(Data.Path.ProxyFile))
                {
                    serializer.Serialize(writer, settings);
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns a default Proxy, mode None, when the file doesn't exist; otherwise reads the
        /// file under the same mutex used by SaveProxySettings.
        /// </summary>
        public static Proxy LoadProxySettings()
        {
            Proxy settings = new Proxy();

            if (System.IO.File.Exists(Data.Path.ProxyFile))
            {
                System.Threading.Mutex mutex = new System.Threading.Mutex(false, "CYRALIA-ReadWriteProxySettings");
                mutex.WaitOne();
                try
                {
                    using (StreamReader reader = new StreamReader(Data.Path.ProxyFile))
                    {
                        System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(Proxy));
                        settings = (Proxy)deserializer.Deserialize(reader);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }

                return settings;
            }

            return settings;
        }

        public class ProxySettings
        {
            /// <summary>
            /// Null until Load or an outside assignment runs; ExistURL reads it without loading,
            /// and both its callers run after a SetProxy call has loaded it.
            /// </summary>
            public static Proxy Settings;

            public static void Load()
            {
                // Each SetProxy call goes through here, so the file is read again on every request
                // and edits take effect on the next one.
                Settings = LoadProxySettings();
            }
        }

        /// <summary>
        /// Public fields and a parameterless constructor are what XmlSerializer uses to write and
        /// read this class.
        /// </summary>
        public class Proxy
        {
            public Functions.ProxyMode proxyMode;
            public CustomProxySettings customProxySettings;
            public Proxy()
            {
                proxyMode = Functions.ProxyMode.None;
                customProxySettings = new CustomProxySettings();
            }


        }

        public class CustomProxySettings
        {
            public string Url;
            /// <summary>
            /// 0 means no port is given, and SetProxy then builds the proxy from Url alone.
            /// </summary>
            public int Port;
            public string User;
            public string Password;
            public List<string> ByPassList;
            public CustomProxySettings()
            {
                Url = "";
                Port = 0;
                ByPassList = new List<string>();
            }
        }

        /// <summary>
        /// Runs one WebClient download and reports completion through DownloadCompleted and the
        /// shared Var.DownloadFinish flag.
        /// </summary>
        private class Downloader
        {
            private volatile bool _completed;
            public bool Finish = false;

            /// <summary>
            /// Returns true only when the asynchronous download was started, after a HEAD check
            /// confirmed the address.
            /// </summary>
            public bool DownloadFile(string address, string location)
            {
                try
                {
                    WebClient webClient = new WebClient();
                    Uri uri = new Uri(address);
                    this._completed = false;
                    bool started = false;
                    Functions.SetProxy(ref webClient);
                    if (Functions.ExistURL(address))
                    {
                        try
                        {
                            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.Completed);
                            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.DownloadProgress);
                            webClient.DownloadFileAsync(uri, location);
                            started = true;
                            // Cleared at start so DownloadCheckerEvent waits for a completion
                            // before it checks files on disk.
                            Var.DownloadFinish = false;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    return started;

                }
                catch(Exception)
                {
                    // A failure before the check, such as an invalid address in the Uri
                    // constructor, is recorded in Var.DownloadError.
                    Var.DownloadError = true;
                    return false;
                }
                
            }

            public bool DownloadCompleted
            {
                get
                {
                    return this._completed;
                }
            }

            public void DownloadProgress(object sender, DownloadProgressChangedEventArgs e)
            {
                int progressPercentage = e.ProgressPercentage;
            }

            /// <summary>
            /// Raised by WebClient when the download ends; the set flags end the polling loop in
            /// DownloadAsyc and let DownloadCheckerEvent go on.
            /// </summary>
            public void Completed(object sender, AsyncCompletedEventArgs e)
            {
                this._completed = true;
                Finish = true;
                Var.DownloadFinish = true;
            }

            /// <summary>
            /// Sends a HEAD request; GetResponse throws WebException for error status codes, so
            /// true means the server answered with a success status.
            /// </summary>
            public static bool FileExistonURL(string URL)
            {
                bool result = false;

                HttpWebResponse webResponse = null;

                // This setting is process-wide and replaces the set of enabled protocols for all
                // later connections.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);

                httpWebRequest.Method = "HEAD";

                try
                {
                    webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                }
                catch (WebException)
                {
                    return false;
                }
                finally
                {
                    if (webResponse != null)
                    {
                        webResponse.Close();
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Runs a Downloader from a one-second timer so the calling thread isn't blocked while the
        /// file downloads.
        /// </summary>
        private class DownloadAsyc
        {
            private string Address;
            private string Location;

            private System.Timers.Timer startDownload;

            public void DownloadAsync(string address, string location)
            {
                Address = address;
                Location = location;

                startDownload = new System.Timers.Timer();
                startDownload.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                startDownload.Interval = 1000;
                startDownload.Start();               

            }
            private bool Start = false;
            /// <summary>
            /// Set to -1 on the first attempt, so later ticks take the else-if branch and stop the
            /// timer; a download is tried once.
            /// </summary>
            private int TryNum = 5;
            private void OnTimedEvent(Object source, ElapsedEventArgs e)
            {
                if (Address != null && Address != "" && !Start && TryNum > 0)
                {
                    TryNum = -1;
                    
                    Downloader d = new Downloader();
                    // If the start succeeded, the timer thread then polls every 500 ms until
                    // Completed runs.
                    Start = d.DownloadFile(Address, Location);

                    while (Start && !d.DownloadCompleted) System.Threading.Thread.Sleep(500);

                    // The timer is stopped here when the file arrived, or on a later tick through
                    // the TryNum branch.
                    if (System.IO.File.Exists(Location))
                    {
                        startDownload.Stop();
                    }
                }else if (TryNum <= 0)
                {
                    startDownload.Stop();
                }
            }
        }
               
        /// <summary>
        /// Applies the saved proxy mode to a RestSharp client; with mode None the client is left as
        /// it is.
        /// </summary>
        private static void SetProxy(ref RestClient webClient)
        {
            Functions.ProxySettings.Load();
            if (Functions.ProxySettings.Settings.proxyMode == Functions.ProxyMode.DefaultSystemProxy)
            {
                webClient.Proxy = WebRequest.GetSystemWebProxy();
            }
            else if (Functions.ProxySettings.Settings.proxyMode == Functions.ProxyMode.CustomProxy)
            {
                if (Functions.ProxySettings.Settings.customProxySettings.ByPassList.Count > 0)
                {

                    // Copies the bypass entries into the array the WebProxy constructor takes; the
                    // true argument also bypasses local addresses.
                    var byPassList = new String[Functions.ProxySettings.Settings.customProxySettings.ByPassList.Count];
                    int index = 0;
                    foreach (string byPass in Functions.ProxySettings.Settings.customProxySettings.ByPassList)
                    {
                        byPassList[index] = byPass;
                        index++;
                    }

                    WebProxy proxy = new WebProxy(Functions.ProxySettings.Settings.customProxySettings.Url, true, byPassList);
                    webClient.Proxy = proxy;
                }

                if (Functions.ProxySettings.Settings.customProxySettings.Port == 0)
                {
                    WebProxy proxy = new WebProxy(Functions.ProxySettings.Settings.customProxySettings.Url);
                    webClient.Proxy = proxy;
                }
                else
                {
                    WebProxy proxy = new WebProxy(Functions.ProxySettings.Settings.customProxySettings.Url, Functions.ProxySettings.Settings.customProxySettings.Port);
                    webClient.Proxy = proxy;
                }
            }
        }

        /// <summary>
        /// Applies the same proxy rules as the RestClient overload to the WebClient used by
        /// Downloader.
        /// </summary>
        private static void SetProxy(ref WebClient webClient)
        {
            Functions.ProxySettings.Load();
            if (Functions.ProxySettings.Settings.proxyMode == Functions.ProxyMode.DefaultSystemProxy)
            {
                webClient.Proxy = WebRequest.GetSystemWebProxy();
            }
            else if (Functions.ProxySettings.Settings.proxyMode == Functions.ProxyMode.CustomProxy)
            {
                if (Functions.ProxySettings.Settings.customProxySettings.ByPassList.Count > 0)
                {

                    var byPassList = new String[Functions.ProxySettings.Settings.customProxySettings.ByPassList.Count];
                    int index = 0;
                    foreach (string byPass in Functions.ProxySettings.Settings.customProxySettings.ByPassList)
                    {
                        byPassList[index] = byPass;
                        index++;
                    }

                    WebProxy proxy = new WebProxy(Functions.ProxySettings.Settings.customProxySettings.Url, true, byPassList);
                    webClient.Proxy = proxy;
                }

                if (Functions.ProxySettings.Settings.customProxySettings.Port == 0)
                {
                    WebProxy proxy = new WebProxy(Functions.ProxySettings.Settings.customProxySettings.Url);
                    webClient.Proxy = proxy;
                }
                else
                {
                    WebProxy proxy = new WebProxy(Functions.ProxySettings.Settings.customProxySettings.Url, Functions.ProxySettings.Settings.customProxySettings.Port);
                    webClient.Proxy = proxy;
                }
            }
        }

        /// <summary>
        /// HEAD check used before every download; true only when the server returns a response, and
        /// any WebException, including error status codes, gives false.
        /// </summary>
        public static bool ExistURL(string URL)
        {
            bool result = false;

            HttpWebResponse webResponse = null;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);

            // The system proxy is used with the current Windows credentials, while the custom
            // proxy uses the saved User and Password.
            if (Functions.ProxySettings.Settings.proxyMode == Functions.ProxyMode.DefaultSystemProxy)
            {
                httpWebRequest.UseDefaultCredentials = true;
                httpWebRequest.Proxy = WebRequest.GetSystemWebProxy();
            }
            else if (Functions.ProxySettings.Settings.proxyMode == Functions.ProxyMode.CustomProxy)
            {
                WebProxy proxy = new WebProxy(Functions.ProxySettings.Settings.customProxySettings.Url, Functions.ProxySettings.Settings.customProxySettings.Port);
                proxy.UseDefaultCredentials = false;
                proxy.Credentials = new NetworkCredential(Functions.ProxySettings.Settings.customProxySettings.User, Functions.ProxySettings.Settings.customProxySettings.Password);
                httpWebRequest.Credentials = proxy.Credentials;
                httpWebRequest.Proxy = proxy;
            }

            httpWebRequest.Method = "HEAD";

            try
            {
                // HEAD fetches only the headers, so the file body isn't transferred by this check.
                webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException)
            {
                return false;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
        #endregion

        #region Math functions
        /// <summary>
        /// Multiplies by the radians-per-degree factor: 180 gives about 3.14159 and 90 about
        /// 1.5708.
        /// </summary>
        public static double DegToRad(double angle)
        {
            return 0.017453292519943295 * angle;
        }
        #endregion


        #region Serialization Classes
        /// <summary>
        /// Typed form of the server response, built by deserializeRequest and kept in Var.JSON for
        /// InsertFamily.
        /// </summary>
        public class JSON
        {
            public string id;
            public string target;
            public string mode;
            public List<BELVITECObject> belviTecObjects;

            public JSON()
            {
                belviTecObjects = new List<BELVITECObject>();
            }
        }

        // Classe que representa um objeto BELVITECObject
        public class BELVITECObject
        {
            /// <summary>
            /// Server-side folder of the .rfa file; DownloadFiles removes trailing slashes in place
            /// before building the URL.
            /// </summary>
            public string Path;
            public string familyName;
            public string familyType;
            public string insertMode;
            public List<instanceParameter> instanceParameters;
            public List<typeParameter> typeParameters;

            public BELVITECObject()
            {
                instanceParameters = new List<instanceParameter>();
                typeParameters = new List<typeParameter>();
            }
        }

        /// <summary>
        /// One instance parameter; its four strings are copied into the parallel Var.InsParams
        /// lists by InsertFamily.
        /// </summary>
        public class instanceParameter
        {
            public string Name;
            public string Value;
            public string Type;
            public string Unit;


            public instanceParameter()
            {

            }

        }

        /// <summary>
        /// One type parameter; its four strings are copied into the parallel Var.TypParams lists by
        /// InsertFamily.
        /// </summary>
        public class typeParameter
        {
            public string Name;
            public string Value;
            public string Type;
            public string Unit;


            public typeParameter()
            {

            }
        }
        #endregion
    }
}
