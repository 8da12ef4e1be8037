using Ellemex.Framework.Toolkit;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;

namespace Ellemex.Framework.Foundation
{
    public static class CultureInfoHelper
    {

        private static Dictionary<int, string> LCID2LangCode = new Dictionary<int,string>();
        private static Dictionary<string, int> LangCode2LCID = new Dictionary<string,int>();
        private static Dictionary<int, int> LCID2Group = new Dictionary<int, int>();
        private static Dictionary<int, int> Group2PrimaryLCID = new Dictionary<int, int>();
        private static Dictionary<int, bool?> AvailableLCID = new Dictionary<int, bool?>();

        static CultureInfo defaultCulture = new CultureInfo("en-US");

        /// <summary>
        /// Adding a code or LCID twice throws, because Dictionary.Add rejects duplicates; this
        /// would fail inside the static constructor and make the whole class unusable.
        /// </summary>
        private static void ProcessCode(int lcid, int group, string tla)
        {
            string name = tla.ToUpperInvariant();
            LangCode2LCID.Add(name, lcid);
            LCID2LangCode.Add(lcid, name);
            LCID2Group.Add(lcid, group);
            AvailableLCID.Add(lcid, null);

            // The first LCID registered for a group becomes its primary, so the call order in
            // ProcessLanguageCodes decides the fallback: 3082 is registered before 1034, so 3082
            // is primary of group 1034.
            if (!Group2PrimaryLCID.ContainsKey(group))
            {
                Group2PrimaryLCID.Add(group, lcid);
            }
        }

        static CultureInfoHelper()
        {
            ProcessLanguageCodes();
        }

        /// <summary>
        /// Creates a culture from a three letter Windows language name, or null if the name is unknown.
        /// </summary>
        public static CultureInfo CreateFrom3LetterWindowsName(string name)
        {
            // Lookups are case-insensitive because codes are stored upper-cased; a null name
            // throws NullReferenceException.
            string upperName = name.ToUpperInvariant();

            return LangCode2LCID.ContainsKey(upperName) ? new CultureInfo(LangCode2LCID[upperName]) : null;
        }

        /// <summary>
        /// Determines whether language is supported.
        /// </summary>
        public static bool IsLanguageSupported(string name)
        {
            string upperName = name.ToUpperInvariant();

            return LangCode2LCID.ContainsKey(upperName);
        }

        /// <summary>
        /// Determines whether language is supported.
        /// </summary>
        public static bool IsLanguageSupported(CultureInfo ci)
        {
            return IsLanguageSupported(ci.LCID);
        }

        /// <summary>
        /// Determines whether language is supported.
        /// </summary>
        public static bool IsLanguageSupported(int lcid)
        {
            return LCID2LangCode.ContainsKey(lcid);
        }

        /// <summary>
        /// Determines whether language is available (i.e. resource is defined).
        /// </summary>
        public static bool IsLanguageAvailable(string name)
        {
            string upperName = name.ToUpperInvariant();

            return (IsLanguageSupported(upperName)
                    && IsLanguageAvailable(LangCode2LCID[upperName]));
        }

        /// <summary>
        /// Determines whether language is available (i.e. resource is defined).
        /// </summary>
        public static bool IsLanguageAvailable(CultureInfo ci)
        {
            return IsLanguageAvailable(ci.LCID);
        }

        /// <summary>
        /// Determines whether language is available (i.e. resource is defined).
        /// </summary>
        public static bool IsLanguageAvailable(int lcid)
        {
            // Availability is computed once per LCID and cached: null means not yet checked.
            if (!IsLanguageSupported(lcid) || !AvailableLCID.ContainsKey(lcid))
                return false;

            bool? res = AvailableLCID[lcid];
            if (res != null)
                return res.Value;

            bool available = false;

            Assembly execAsm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            if (execAsm == null)
            {
                Logger.Error("Cannot determine entry/executing assembly, assuming all cultures are available");
                // Without an assembly to probe, only primary LCIDs of their groups count as
                // available, so fallbacks still resolve to one culture per group.
                available = Group2PrimaryLCID[LCID2Group[lcid]] == lcid; // must be one-to-one
            }
            else
            {
                CultureInfo ci = new CultureInfo(lcid);
                try
                {
                    // A missing satellite assembly normally throws FileNotFoundException rather
                    // than returning null; that and the two load errors are cached as unavailable.
                    Assembly ci_asm = execAsm.GetSatelliteAssembly(ci);
                    available = ci_asm != null;
                }
                catch (System.IO.FileNotFoundException e)
                {
                    Logger.Warn(String.Format("Cannot find satellite assembly for {0}, assuming language not available", ci), e);
                }
                catch (System.IO.FileLoadException e)
                {
                    Logger.Error(String.Format("Wrong satellite assembly for {0}, perhaps mismatched language, assuming language not available", ci), e);
                }
                catch (System.BadImageFormatException e)
                {
                    Logger.Error(String.Format("Wrong image format of satellite assembly for {0}, perhaps image corrupt, assuming language not available", ci), e);
                }
            }
            // The cached result is never refreshed, so satellite assemblies deployed after the
            // first check are not seen until restart. Concurrent first calls write to a plain
            // Dictionary without locking.
            AvailableLCID[lcid] = available;

            return available;
        }

        /// <summary>
        /// Converts LCID to three letter name.
        /// </summary>
        public static string GetNameFromLCID(int lcid)
        {
            if (LCID2LangCode.ContainsKey(lcid))
                return LCID2LangCode[lcid];

            return null;
        }

        /// <summary>
        /// Tries to find an available culture that most closely matches the specified one. As part of this,
        /// the filter has to pass
        /// </summary>
        /// <remarks>
        /// If no better match is found, the default culture is returned, or null if the filter rejects it.
        /// </remarks>
        /// <returns>
        /// The sequence is choosing the first match from:
        /// <list type="bullet">
        /// <item><description>the specified culture itself (e.g. es-MX for es-MX)</description></item>
        /// <item><description>primary culture of its language group (e.g. es-ES for es-MX)</description></item>
        /// <item><description>if it belongs to no group, a primary culture with the same ISO language (2-letter code)</description></item>
        /// <item><description>default culture (e.g. en-US for es-MX)</description></item>
        /// </list>
        /// </returns>
        public static CultureInfo FindAvailableCulture(CultureInfo ci, Predicate<CultureInfo> filter)
        {
            if (ci != null)
            {
                // If culture is directly available, prefer that
                if (IsLanguageAvailable(ci) && (filter == null || filter(ci)))
                    return ci;

                CultureInfo secondLevel;
                string iso;                     // to unclutter initialization loop

                // Find culture from same culture group, if defined
                if (LCID2Group.ContainsKey(ci.LCID))
                {
                    try
                    {
                        // The constructor throws ArgumentException when the primary LCID is not a
                        // valid culture on this system, which skips to the default culture.
                        secondLevel = new CultureInfo(Group2PrimaryLCID[LCID2Group[ci.LCID]]);
                        if (IsLanguageAvailable(secondLevel) && (filter == null || filter(secondLevel)))
                            return secondLevel;
                    }
                    catch (System.ArgumentException)
                    {
                        // Weird primary LCID (not a valid culture); bad data, but we just skip it and try next option
                    }
                }
                else // No culture of same group, let's find a different country instead
                {
                    iso = ci.TwoLetterISOLanguageName;
                    // Only primary LCIDs are scanned, in group registration order, and the first
                    // available one with the same two-letter language wins.
                    foreach (int lcid in Group2PrimaryLCID.Values)
                    {
                        CultureInfo possibleMatch = new CultureInfo(lcid);
                        if (possibleMatch.TwoLetterISOLanguageName != iso)
                            continue;
                        if (IsLanguageAvailable(possibleMatch) && (filter == null || filter(possibleMatch)))
                            return possibleMatch;
                    }
                }
            }

            // If everything, fail, return culture guaranteed to exist
            return GetDefaultCulture(filter);
        }
        /// <summary>
        /// Tries to find alternative culture given a specific one. Will not attempt default language if that is
        /// identical to the culture specified.
        /// </summary>
        public static CultureInfo GetAlternateCulture(CultureInfo ci)
        {
            if (ci == null)
                return null;

            int lcid;
            // Unlike FindAvailableCulture, the group primary is returned without checking
            // availability; if ci already is the primary or that culture cannot be built, the
            // default culture is tried next.
            if (LCID2Group.ContainsKey(ci.LCID))
            {
                lcid = Group2PrimaryLCID[LCID2Group[ci.LCID]];
                if (lcid != ci.LCID)
                {
                    try {
                        return new CultureInfo(lcid);
                    }
                    catch (System.ArgumentException) {
                    }
                }
            }
            else
            {
                string iso = ci.TwoLetterISOLanguageName;
                foreach (int l in Group2PrimaryLCID.Values)
                {
                    CultureInfo possibleMatch = new CultureInfo(l);
                    if (possibleMatch.TwoLetterISOLanguageName != iso)
                    {
                        continue;
                    }
                    if (IsLanguageAvailable(possibleMatch))
                    {
                        return possibleMatch;
                    }
                }
            }

            // Null means no alternative exists, e.g. en-US is its own group primary and also the
            // default.
            return (defaultCulture.LCID != ci.LCID) ? defaultCulture : null;
            }
        /// <summary>
        /// Convert string name/LCID to culture, and otherwise behave like
        /// <see cref="FindAvailableCulture(CultureInfo, Predicate{CultureInfo})"/>.
        /// </summary>
        public static CultureInfo FindAvailableCulture(string name, Predicate<CultureInfo> filter)
        {
            CultureInfo sl_ci;
            // Three-letter Windows codes are tried first, so a name that is both such a code and a
            // culture name resolves through the table.
            if ((sl_ci = CreateFrom3LetterWindowsName(name)) != null)
                return FindAvailableCulture(sl_ci, filter);
            try
            {
                // Accepts any culture name .NET knows, even one absent from the table, which then
                // falls back by ISO language.
                CultureInfo ci = new CultureInfo(name);
                return FindAvailableCulture(ci, filter);
            }
            catch (System.ArgumentException)
            {
                // Here in case culture supplied is invalid
                return GetDefaultCulture(filter);
            }
        }

        /// <summary>
        /// Gets default (en-US) culture.
        /// </summary>
        public static CultureInfo GetDefaultCulture(Predicate<CultureInfo> filter)
        {
            // The filter sees only en-US; a rejection yields null instead of another culture.
            return (filter == null || filter(defaultCulture))
                ? defaultCulture
                : null;
        }

        private static void ProcessLanguageCodes()
        {
        	ProcessCode(1033, 1033, "ENU");//en-US 
        	ProcessCode(2057, 1033, "ENG");//en-GB 
        	ProcessCode(4105, 1033, "ENC");//en-CA 
        	ProcessCode(3081, 1033, "ENA");//en-AU 
			ProcessCode(1058, 1058, "UKR");//uk-UA 
			ProcessCode(1041, 1041, "JPN");//ja-JP 
			ProcessCode(1049, 1049, "RUS");//ru-RU 
			ProcessCode(1031, 1031, "DEU");//de-DE 
			ProcessCode(1036, 1036, "FRA");//fr-FR 
			ProcessCode(3084, 1036, "FRC");//fr-CA 
			ProcessCode(1040, 1040, "ITA");//it-IT 
			ProcessCode(1046, 1046, "PTB");//pt-BR 
			ProcessCode(2070, 1046, "PTG");//pt-PT 
			ProcessCode(1030, 1030, "DAN");//da-DK 
			ProcessCode(1043, 1043, "NLD");//nl-NL 
			ProcessCode(1028, 1028, "CHT");//zh-TW 
			ProcessCode(2052, 1028, "CHS");//zh-CN 
			ProcessCode(3076, 1028, "ZHH");//zh-HK 
			ProcessCode(4100, 1028, "ZHI");//zh-SG 
			ProcessCode(5124, 1028, "ZHM");//zh-MO 
			ProcessCode(1035, 1035, "FIN");//fi-FI 
			ProcessCode(1038, 1038, "HUN");//hu-HU 
			ProcessCode(1045, 1045, "PLK");//pl-PL 
			ProcessCode(1053, 1053, "SVE");//sv-SE 
			ProcessCode(1044, 1044, "NOR");//nb-NO 
			ProcessCode(1029, 1029, "CSY");//cs-CZ 
			ProcessCode(1042, 1042, "KOR");//ko-KR 
			ProcessCode(1051, 1051, "SKY");//sk-SK 
			ProcessCode(1060, 1060, "SLV");//sl-SI 
			ProcessCode(1032, 1032, "ELL");//el-GR 
			ProcessCode(1055, 1055, "TRK");//tr-TR 
			ProcessCode(1054, 1054, "THA");//th-TH 
			ProcessCode(3082, 1034, "ESN");//es-ES 
			ProcessCode(1034, 1034, "ESP");//es-ES 
			ProcessCode(11274, 1034, "ESS");//es-AR 
			ProcessCode(16394, 1034, "ESB");//es-BO 
			ProcessCode(13322, 1034, "ESL");//es-CL 
			ProcessCode(9226, 1034, "ESO");//es-CO 
			ProcessCode(5130, 1034, "ESC");//es-CR 
			ProcessCode(7178, 1034, "ESD");//es-DO 
			ProcessCode(12298, 1034, "ESF");//es-EC 
			ProcessCode(17418, 1034, "ESE");//es-SV 
			ProcessCode(4106, 1034, "ESG");//es-GT 
			ProcessCode(18442, 1034, "ESH");//es-HN 
			ProcessCode(2058, 1034, "ESM");//es-MX 
			ProcessCode(19466, 1034, "ESI");//es-NI 
			ProcessCode(6154, 1034, "ESA");//es-PA 
			ProcessCode(15370, 1034, "ESZ");//es-PY 
			ProcessCode(10250, 1034, "ESR");//es-PE 
			ProcessCode(20490, 1034, "ESU");//es-PR 
			ProcessCode(14346, 1034, "ESY");//es-UY 
			ProcessCode(8202, 1034, "ESV");//es-VE 
			ProcessCode(1027, 1027, "CAT");//ca-ES 
			ProcessCode(1050, 1050, "HRV");//hr-HR 
			ProcessCode(1025, 1025, "ARA");//ar-SA 
			ProcessCode(5121, 1025, "ARG");//ar-DZ 
			ProcessCode(15361, 1025, "ARH");//ar-BH 
			ProcessCode(3073, 1025, "ARE");//ar-EG 
			ProcessCode(2049, 1025, "ARI");//ar-IQ 
			ProcessCode(11265, 1025, "ARJ");//ar-JO 
			ProcessCode(13313, 1025, "ARK");//ar-KW 
			ProcessCode(12289, 1025, "ARB");//ar-LB 
			ProcessCode(4097, 1025, "ARL");//ar-LY 
			ProcessCode(6145, 1025, "ARM");//ar-MA 
			ProcessCode(8193, 1025, "ARO");//ar-OM 
			ProcessCode(16385, 1025, "ARQ");//ar-QA 
			ProcessCode(10241, 1025, "ARS");//ar-SY 
			ProcessCode(7169, 1025, "ART");//ar-TN 
			ProcessCode(14337, 1025, "ARU");//ar-AE 
			ProcessCode(9217, 1025, "ARY");//ar-YE 
			ProcessCode(1037, 1037, "HEB");//he-IL 
			ProcessCode(1057, 1057, "IND");//id-ID 
			ProcessCode(1086, 1086, "MSL");//ms-MY 

        }
    }
}
