/*
 * Holds process-wide settings and shared state as static fields in two nested classes. Var carries
 * tokens, the API version and server address, download flags and parameter lists. Path carries
 * folders and files under a single program data root. The only computation is string joining, done
 * once when each class is first used.
 */
using drariZa;
using System;
using System.Collections.Generic;
using static drariZa.Functions;

namespace drariZa
{
    public class Data
    {
        public Data()
        {

        }

        public class Var
        {
            public Var()
            {

            }

            public static string TokenStart = "#$BELVITEC_id$";
            public static string TokenEnd = "#";
            public static string EventId = null;
            public static string ApiVer = "v1.1";
            /// <summary>
            /// Static fields initialize in textual order, so ApiVer must stay above this line;
            /// otherwise it would still be null here and the version segment would come out empty.
            /// </summary>
            public static string DataServerUrl = "http://api.dataserver.example/" + ApiVer + "/";



            public static List<string> InsertData = null;
            public static List<string> InsertDataExecute = null;

            public static bool DownloadFinish;
            public static bool DownloadError;

            public static List<string> InsParamsValues = new List<String>();
            public static List<string> InsParamsNames = new List<String>();
            public static List<string> InsParamsTypes = new List<String>();
            public static List<string> InsParamsUnits = new List<String>();

            public static List<string> TypParamsValues = new List<String>();
            public static List<string> TypParamsNames = new List<String>();
            public static List<string> TypParamsTypes = new List<String>();
            public static List<string> TypParamsUnits = new List<String>();

            public static string LibraryOrigin = "Library-Orgin";

            public static JSON JSON;
        }

        public class Path
        {
            
            public Path()
            {

            }

            public static string ProgramData = "C:\\ProgramData\\belviTec";
            /// <summary>
            /// Built from ProgramData when Path is first used, so reassigning ProgramData later
            /// updates neither this value nor ProxyFile.
            /// </summary>
            public static string TempFolder = ProgramData + "\\Temp";
            public static string ProxyFile = ProgramData + "\\ProxySettings.xml";
        }
    }
}
